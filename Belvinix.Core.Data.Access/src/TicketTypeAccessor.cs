/*
 * Timable accessor for CountTicketType that extends tag uploading. After the base upload, it runs
 * the nested tagged-category accessor on the same object or list. For a single object, it also
 * reloads Tag2 through TagAccessor's cached SelectByKey.
 */
using System;
using System.Collections;
using Belvinix.Common;
using BLToolkit.DataAccess;
using BLToolkit.Common;
using BLToolkit.Aspects;
using Belvinix.Common.Misc.DataAccess.Base;

using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Ticket;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Access.Base;

namespace Belvinix.Core.Data.Access
{
	public abstract class TicketTypeAccessor : ITimableDataAccessorBase<CountTicketType, TimablePayMean, TicketTypeAccessor>
	{
        public class TagedTicketTypeAccessor : TaggedCategoryAccessorBase<CountTicketType, CountTicketType, TagedTicketTypeAccessor>
        {
        }

		/// <summary>
		/// Both helper accessors are static, so every TicketTypeAccessor instance shares them.
		/// </summary>
		private static readonly TagedTicketTypeAccessor _tca = TagedTicketTypeAccessor.CreateInstance();
		private static readonly TagAccessor _tagAccessor = TagAccessor.CreateInstance();
		
		#region Upload Tags

		protected override void DoUploadInternal(DbManager db, object obj)
		{
			base.DoUploadInternal(db, obj);

			CountTicketType objCtt = (CountTicketType)obj;
			_tca.UploadTags(db, objCtt);
			// If no tag has that Id, the existing Tag2 is kept. A null Tag2 throws here.
			objCtt.Tag2 = _tagAccessor.SelectByKey(db, objCtt.Tag2.Id) ?? objCtt.Tag2;
			// тут маленький хак: чтобы не устанавливался объект не синхронный с базой, если он в мапинге
			if (!objCtt.IsInMapping) objCtt.AcceptChanges();
		}

		protected override void DoUploadInternal(DbManager db, IList list, Type type)
		{
			base.DoUploadInternal(db, list, type);
			// The list path neither reloads Tag2 nor calls AcceptChanges.
			_tca.UploadTags(db, list);
		}

		#endregion
	}
}
