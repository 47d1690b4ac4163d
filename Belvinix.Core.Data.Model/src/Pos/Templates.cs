using System;
using System.Collections.Generic;

namespace Belvinix.Core.Data.Model.Pos
{
	/// <summary>
	/// Шаблоны печати.
	/// </summary>
	public class Templates
	{
		/// <summary>
		/// Конструктор класса, заполняет шаблоны.
		/// </summary>
		public Templates(
			string ticketFormat,
            string ticketWebFormat,
			List<GoodsFormat> goodsFormat,
			List<GoodsFormat> groupGoodsFormat,
			string templateBar,
			string templateFreeDoc,
			string titleCheck,
            string fromaccountFormat,
            string templateInsurance)
		{
			this.TemplateFreeDoc = templateFreeDoc;
			this.TemplateBar = templateBar;
			this.TicketFormat = ticketFormat;
            this.TicketWebFormat = ticketWebFormat;
			this.GoodsFormat = goodsFormat;
			this.GroupGoodsFormat = groupGoodsFormat;
			this.TitleCheck = titleCheck;
            this.FromAccountFormat = fromaccountFormat;
            this.TemplateInsurance = templateInsurance;

		}

		#region свойства

		/// <summary>
		/// Шаблон печати Штрих-Кода
		/// </summary>
		public string TemplateBar { get; private set; }

		/// <summary>
		/// Шаблон печати брони
		/// </summary>
		public string TemplateFreeDoc { get; private set; }

		/// <summary>
		/// Шаблон печати чека.
		/// </summary>
		public string TicketFormat { get; private set; }

        public string TicketWebFormat { get; private set; }

		/// <summary>
		/// Шаблон печати товара в чеке.
		/// </summary>
		public List<GoodsFormat> GoodsFormat { get; private set; }

        public string FromAccountFormat { get; private set; }

		/// <summary>
		/// Шаблон печати знака товара в группе в одном чеке
		/// </summary>
		public List<GoodsFormat> GroupGoodsFormat { get; private set; }

		/// <summary>
		/// Шаблон печати заголовка чека.
		/// </summary>
		public string TitleCheck { get; private set; }

        /// <summary>
        /// Шаблон печати страхового документа
        /// </summary>
        public string TemplateInsurance { get; private set; }

		#endregion

	}

	/// <summary>
	/// Формат печати товара
	/// </summary>
	public class GoodsFormat
	{
		/// <summary>
		/// Создает комбинацию форм печати, разбивает на части
		/// </summary>
		public GoodsFormat(string s)
		{
			// Setting Format through the private setter rebuilds Arg, so Arg always matches the
			// current format string.
			Format = s;
		}

		/// <summary>
		/// Формат печати
		/// </summary>
		public string Format
		{
			get { return _format; }

			private set
			{
				_format = value;
				Arg = new List<int>();
				FormatArg(_format, Arg);
			}
		}

		/// <summary>
		/// Собирает в список номера аргументов вида {n} из строки формата
		/// </summary>
		private void FormatArg(string format, List<int> m)
		{
			// i is advanced only by IndexOf and the ++i below, so each '{' is visited once and the
			// loop ends when none is left.
			for (int i = 0; i < format.Length; )
			{
				i = format.IndexOf("{", i); // находим первый 
				if (i < 0)
				{
					break;
				}
				++i;
				// Prefixes of growing length are parsed after '{' and the last one that parses is
				// kept, so "{12}" yields 12.
				int end = 1;
				int x = -1;
				int y;
				while (true)
				{
					// TryParse вылетает за пределы!!!
					if (i + end > format.Length)
					{
						// Stops before Substring would read past the end of the string when the
						// format ends inside a number.
						break;
					}
					if (!int.TryParse(format.Substring(i, end++), out y))
					{
						break;
					}
					x = y;
				}
				// A '{' not followed by digits leaves x at -1 and adds nothing.
				if (x >= 0)
				{
					int q = x;
					m.Add(q);
				}
			}
		}

		/// <summary>
		/// Формат
		/// </summary>
		private string _format;

		/// <summary>
		/// Аргументы
		/// </summary>
		public List<int> Arg;
	}
}
