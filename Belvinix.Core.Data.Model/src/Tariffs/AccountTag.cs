using System;
using BLToolkit.DataAccess;
using BLToolkit.Mapping;
using BLToolkit.Reflection;
using BLToolkit.TypeBuilder;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Properties;
using Belvinix.Common.Misc.DataAccess.Base;

namespace Belvinix.Core.Data.Model.Tariffs
{
	/// <summary>
	/// Описывает attach тега к сущности.
	/// </summary>
	[MapField("OwnerId","Owner.Id")]
	[MapField("TagId", "Tag.Id")]
	[MapField("AccountTagId", "Id")]
	[Identity(FieldName = "Id")]
	public abstract class AccountTag : Stock, IAccountTag, ITag, ICloneable
	{


		#region Relations

		/// <summary>
		/// Тариф на платеж.
		/// </summary>
		[Belvinix.Common.Misc.DataAccess.Base.Relation]
		public abstract Tag Tag { get; set; }

		/// <summary>
		/// Количетво средств.
		/// </summary>
		public abstract Decimal Amount { get; set; }

		#endregion
		/// <summary>
		/// Объект, к которому прикреплен тариф.
		/// </summary>
		[InstanceType(typeof(InstancedEditableValue<Stock>))]
		public abstract Stock Owner { get; set; }

		/// <summary>
		/// The copy is shallow, so the clone shares Tag and Owner with the source.
		/// </summary>
		object ICloneable.Clone()
		{
			return MemberwiseClone();
		}

		public override string GetAuditEntityName()
		{
			return Properties.Resources.AccountTag_GetAuditEntityName;
		}
	}

	/// <summary>
	/// Аттач тега к не-сущести.
	/// </summary>
	[XmlIncludeAbstract(typeof(Tag))]
	public class AccountTagDataObject : IAccountTag, ITag
	{
		
		#region Constructors
		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		public AccountTagDataObject() : this(Stock.CreateInstance<Tag>(), Decimal.Zero)
			{
			}

		/// <summary>
		/// Only the tag and amount are copied, and the Tag object itself is shared with the source.
		/// </summary>
		public AccountTagDataObject(IAccountTag source)
		{
			Tag = source.Tag;
			Amount = source.Amount;
		}

		public AccountTagDataObject(Tag tag, decimal amount)
		{
			Tag = tag;
			Amount = amount;
		}
		#endregion
		/// <summary>
		/// Тариф.
		/// </summary>
		[Relation]
		public Tag Tag { get; set; }

		/// <summary>
		/// Сумма.
		/// </summary>
		public Decimal Amount { get; set; }
	}
}
