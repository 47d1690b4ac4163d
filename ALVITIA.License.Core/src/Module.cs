using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;
using ALVITIA.License.Core.Properties;

namespace ALVITIA.License.Core
{
	/// <summary>
	/// Описание модуля, входящего в продукт
	/// </summary>
    [DataContract]
	[Serializable]
	public class Module : CodedEntity
	{
        /// <summary>
        /// Starts with an empty Features list so AppendData and AddInfo never see null.
        /// </summary>
        public Module()
        {
            Features = new List<Feature>();
        }
		
        ///<summary>
		/// Название модуля
		///</summary>
        [DataMember]
		[Browsable(true)]
		public string Name { get; set; }

		/// <summary>
		/// Список возможностей модуля
		/// </summary>
        [DataMember]
        public List<Feature> Features { get; set; }

		/// <summary>
		/// Количество доступных экземпляров модуля
		/// </summary>
        [DataMember]
		[Browsable(true)]
		public int Count { get; set; }

		/// <summary>
		/// Добавляет в буфер данные элемента, используемые для создания подписи
		/// </summary>
		/// <param name="sb">Буфер для записи данных</param>
		public override void AppendData(StringBuilder sb)
		{
			base.AppendData(sb);

			// The code is upper-cased with the current culture, so signature data can differ
			// between cultures. Throws if Code is null.
			sb.Append(Code.ToUpper()).Append("$").Append(Count.ToString(CultureInfo.InvariantCulture)).Append("{");
			Features.AppendData(sb);
			sb.Append("}");
		}

		protected internal override StringBuilder AddInfo(StringBuilder sb, string ident)
		{
			// Shows Name alone, with no fallback to Code, unlike ProductName.
			sb.Append(ident).AppendFormat(Resources.SoftwareLicense_ToString_ModuleCount, Name, Count).AppendLine();
            if (Features.Count > 0)
            {
                sb.Append(ident).Append(Resources.SoftwareLicense_ToString_Ident).AppendLine(Resources.SoftwareLicense_ToString_Options);
                foreach (var feature in Features)
                {
                    feature.AddInfo(sb, Resources.SoftwareLicense_ToString_Ident);
                }
            }
            return sb;
		}
	}
}
