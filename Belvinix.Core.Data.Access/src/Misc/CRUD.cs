/*
 * Names the kind of write, with Create as a second name for Insert.
 */
using BLToolkit.Data;
using Belvinix.Common;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.ServicePoints;

namespace Belvinix.Core.Data.Access.Misc
{
    /// <summary>
    /// Create = Insert gives Create the value 0, so Create equals CRUD.Insert and Update stays 1.
    /// </summary>
    public enum CRUD { Insert, Update, Create = Insert }
}
