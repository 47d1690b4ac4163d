/*
 * Wraps another license store and runs every call under one shared lock, so only one thread at a
 * time reaches the wrapped store through this wrapper.
 */
using System;
using System.Collections.Generic;

namespace ALVITIA.License.Core.Server.Storage
{
    public class SyncronizedStorage : ILicenseStorage
    {
        private readonly ILicenseStorage _storage;
        private readonly object _syncRoot = new object();

        public SyncronizedStorage(ILicenseStorage storage)
        {
            _storage = storage;
        }

        public void Save(SoftwareLicense license)
        {
            lock (_syncRoot)
                _storage.Save(license);
        }

        public SoftwareLicense Get(Guid guid)
        {
            lock (_syncRoot)
                return _storage.Get(guid);
        }

        public IEnumerable<SoftwareLicense> All()
        {
            lock (_syncRoot)
                return _storage.All();
        }

        public SoftwareLicense Get(string product)
        {
            lock (_syncRoot)
                return _storage.Get(product);
        }

        public Packet IncrementPacket(Guid license, Guid packet)
        {
            // Holding the lock across the whole increment keeps the read, change and save
            // together, so two concurrent increments through this wrapper cannot both read the
            // same old value.
            lock (_syncRoot)
                return _storage.IncrementPacket(license, packet);
        }
    }
}
