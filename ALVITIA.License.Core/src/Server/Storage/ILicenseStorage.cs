/*
 * Storage contract for licenses: save, find by guid or by product, list all, and increment a
 * packet identified by license and packet guids.
 */
using System;
using System.Collections.Generic;

namespace ALVITIA.License.Core.Server.Storage
{
    /// <summary>
    /// Хранилище данных лицензий
    /// </summary>
    public interface ILicenseStorage
    {
        void Save(SoftwareLicense license);
        SoftwareLicense Get(Guid guid);
        SoftwareLicense Get(string product);
        IEnumerable<SoftwareLicense> All();
        Packet IncrementPacket(Guid license, Guid packet);
    }
}
