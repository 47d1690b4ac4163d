// Stand-in for BLToolkit (not served by any registry): type extensions (mapping metadata kept outside the classes),
// written from their callers. No extensions are loaded here: every type has an empty one.
using System;
using System.Collections.Generic;

namespace BLToolkit.Reflection.Extension
{
	public class ExtensionList : Dictionary<string, TypeExtension>
	{
	}

	public class MemberExtension
	{
		public MemberExtension(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	public class TypeExtension
	{
		public TypeExtension(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public MemberExtension this[string memberName]
		{
			get { return new MemberExtension(memberName); }
		}

		public static TypeExtension GetTypeExtension(Type type, ExtensionList typeExtensions)
		{
			TypeExtension ext;
			return typeExtensions != null && typeExtensions.TryGetValue(type.FullName, out ext) ? ext : new TypeExtension(type.FullName);
		}
	}
}
