/*
 * A product holds a name, a code and lists of features and modules, all created empty by the
 * constructor so that both methods can iterate over them without null checks. AppendData adds the
 * product's part of the signed string after the base entity data. AddInfo writes a readable,
 * indented summary of the same lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;
using ALVITIA.License.Core.Properties;

namespace ALVITIA.License.Core
{
	/// <summary>
	/// Описание продукта, который предоставляется по лицензии
	/// </summary>
    [DataContract]
	[Serializable]
	public class Product : CodedEntity
	{
        public Product()
        {
            Features = new List<Feature>();
            Modules = new List<Module>();
        }

		/// <summary>
		/// Полное имя продукта
		/// </summary>
        [DataMember]
		public string Name { get; set; }

		/// <summary>
		/// Коллекция возможностей продукта
		/// </summary>
        [DataMember]
        public List<Feature> Features { get; set; }

		/// <summary>
		/// Коллекция модулей продукта
		/// </summary>
        [DataMember]
        public List<Module> Modules { get; set; }

		/// <summary>
		/// Добавляет в буфер данные продукта, используемые для создания подписи
		/// </summary>
		/// <param name="sb">Буфер для записи данных</param>
		public override void AppendData(StringBuilder sb)
		{
			base.AppendData(sb);

			// Layout is Code$Features{...}Modules{...}; the labels and braces keep the two lists
			// apart in the signed text.
			sb.Append(Code).Append("$").Append("Features{");
			Features.AppendData(sb);
			sb.Append("}").Append("Modules{");
			Modules.AppendData(sb);
			sb.Append("}");
		}

        protected internal override StringBuilder AddInfo(StringBuilder sb, string ident)
        {
            // The name heading is written only on a top-level call; SoftwareLicense passes an
            // indent and prints the name itself.
            if (string.IsNullOrEmpty(ident))
            {
                sb.AppendLine(Name ?? Code);
            }

            if (Features.Count > 0)
            {
                sb.AppendLine(Resources.SoftwareLicense_ToString_Options);
                // Children always get the single standard indent, whatever ident was passed in.
                foreach (var feature in Features)
                {
                    feature.AddInfo(sb, Resources.SoftwareLicense_ToString_Ident);
                }
            }

            if (Modules.Count > 0)
            {
                sb.AppendLine(Resources.SoftwareLicense_ToString_Modules);
                foreach (var module in Modules)
                {
                    module.AddInfo(sb, Resources.SoftwareLicense_ToString_Ident);
                }
            }
            return sb;
        }
    }
}
