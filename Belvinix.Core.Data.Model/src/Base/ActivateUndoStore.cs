using System;

namespace Belvinix.Core.Data.Model.Base
{
	/// <summary>
	/// Этот класс отвечает за возможность отмены изменения периода действия/тарифного плана
	/// </summary>
	internal class ActivateUndoStore
	{
		/// <summary>
		/// Дата/время начала периода действия
		/// </summary>
		public DateTime Start;

		/// <summary>
		/// Дата/время окончания периода действия
		/// </summary>
		public DateTime End;

		/// <summary>
		/// Применялся ли тарифный план
		/// </summary>
		public bool IsTpApplied;

		/// <summary>
		/// Запомнить параметры периода действия из источника
		/// </summary>
		/// <param name="source">источник</param>
		public void SetFrom(ITimeable source)
		{
			// Snapshot taken before a change. DateTime values are copied, so later edits to the
			// source do not alter it.
			Start = source.Start;
			End = source.End;
			IsTpApplied = source.IsTimePatternApplied;
		}

		/// <summary>
		/// Применить параметры периода действия к получателю
		/// </summary>
		/// <param name="source">получатель</param>
		public void SetTo(ITimeable source)
		{
			// Restores all three values together. Without a prior SetFrom, it writes
			// DateTime.MinValue and false.
			source.Start = Start;
			source.End = End;
			source.IsTimePatternApplied = IsTpApplied;
		}
	}
}
