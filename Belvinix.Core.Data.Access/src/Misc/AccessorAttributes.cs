using System;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Метки классов доступа к данным: расширенная схема, привязка объектов к пространству имён кэша,
	/// интервал жизни кэшированных наборов, абстрактный и создаваемый вручную класс доступа.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class ExtendedSchemaAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ObjectBindingAttribute : Attribute
	{
		public string Namespace { get; set; }
		public Type[] Types { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class CacheSetsAttribute : Attribute
	{
		public int MaxCacheInterval { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class AbstractAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ManuallyCreatedAttribute : Attribute
	{
	}
}
