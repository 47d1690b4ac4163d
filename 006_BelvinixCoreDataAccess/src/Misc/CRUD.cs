using BLToolkit.Data;
using Belvinix.Common;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.ActionInfos;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Events;
using Belvinix.Core.Data.Model.ExtraInfos;
using Belvinix.Core.Data.Model.Images;
using Belvinix.Core.Data.Model.Internal;
using Belvinix.Core.Data.Model.Journals;
using Belvinix.Core.Data.Model.JournalInfos;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Data.Model.Organizations;
using Belvinix.Core.Data.Model.Records;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.Zones;
using Belvinix.Core.Data.Model.Zones.Base;

namespace Belvinix.Core.Data.Access.Misc
{
    /// <summary>
    /// Chooses whether a record is written as a new row or as an update to an existing one.
    /// </summary>
    public enum CRUD { Insert, Update }
}
