/*
 * Uploads one object, or a list of items of a given type, through a DbManager.
 */
using System.Collections;
using BLToolkit.Data;

namespace Belvinix.Core.Data.Access.Base
{
    public interface IDoUpload
    {
        void DoUpload(DbManager db, IList list, System.Type type);
        void DoUpload(DbManager db, object obj);
    }
}
