/*
 * Exposes the base tagged-category upload for TaggedCategory as public UploadTags overloads, for a
 * single object or for a list with its element type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Belvinix.Common;
using BLToolkit.DataAccess;
using BLToolkit.Aspects;
using BLToolkit.Common;

using BLToolkit.Data;
using BLToolkit.Data.Linq;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Access.Base;

namespace Belvinix.Core.Data.Access
{
	public abstract class TaggedCategoryAccessor : TaggedCategoryAccessorBase<TaggedCategory, TaggedCategory, TaggedCategoryAccessor>
	{
		public void UploadTags(DbManager db, object obj)
		{
			DoUploadInternal(db, obj);
		}

		public void UploadTags(DbManager db, IList list, Type type)
		{
			DoUploadInternal(db, list, type);
		}

	}
}
