using System;

namespace AAASecurity.Authorization
{
	/// <summary>
	/// пользователи и группы, внедренные в программу
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class EmbeddedSubjectAttribute : Attribute
	{
		public string Name { get; private set; }
		public bool IsGroup { get; private set; }
		public string ResourceName { get; private set; }

		public EmbeddedSubjectAttribute(string name, bool isGroup, string resourceName)
		{
			Name = name;
			IsGroup = isGroup;
			ResourceName = resourceName;
		}
	}

	/// <summary>
	/// группа, внедренная в программу
	/// </summary>
	public class EmbeddedGroup : EmbeddedSubjectAttribute
	{
		public EmbeddedGroup(string name, string resourceName)
			: base(name, true, resourceName)
		{ }
	}

	/// <summary>
	/// принадлежность пользователя к группе, внедренная в программу
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class EmbeddedRelationAttribute : Attribute
	{
		public EmbeddedRelationAttribute(string user, string group)
		{
			User = user;
			Group = group;
		}

		public string User { get; private set; }

		public string Group { get; private set; }
	}

	/// <summary>
	/// указывает разрешение на использование функциональности программы для
	/// пользователя (группы), внедренных в программу
	/// </summary>
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
	public sealed class EmbeddedPermissionAttribute : Attribute
	{
		public string SubjectName { get; private set; }
		public AuthorizationManager.Permission Permission { get; private set; }

		public EmbeddedPermissionAttribute(string subjectName, AuthorizationManager.Permission permission)
		{
			SubjectName = subjectName;
			Permission = permission;
		}
	}

	/// <summary>
	/// пользователь, принадлежащий группе с разрешением Grant
	/// 
	/// по умолчанию пароль пользователя хранится в ресурсе системы защиты, имя
	/// которого составляется как конкатенация Login и имени пользователя,
	/// например: LoginAdministrator
	/// </summary>
	public class EmbeddedUser : EmbeddedSubjectAttribute
	{
		/// <summary>
		/// The password resource name is "Login" plus the user name, for example
		/// "LoginAdministrator".
		/// </summary>
		public EmbeddedUser(string name)
			: this(name, "Login" + name)
		{ }

		public EmbeddedUser(string name, string resourceName)
			: base(name, false, resourceName)
		{ }
	}
}
