/*
 * Carries the settings of one work session, such as organisation, connection string, operator card
 * and geography, and can be frozen to make it read-only. Every setter calls AssertNotFreeze, so
 * after Freeze any assignment throws InvalidOperationException. Clone is the way to get an
 * editable copy.
 */
using System;
using System.Runtime.Serialization;
using BLToolkit.Mapping;

namespace Belvinix.Core.SkiLease
{
    [Serializable, DataContract(Namespace = "http://cytebex.ru/ski2")]
    public class SessionDesc : ICloneable
    {
        private Guid _sessionId;
        private int _organisationId;
        private string _organisationName;
        private string _connectionString;
        private string _opCard;
        private bool _isFrozen;
        private int _geographyId;
        private bool _isCashierWaitingAllowed;

        [DataMember]
        public Guid SessionId
        {
            get { return _sessionId; }
            set
            {
                AssertNotFreeze();
                _sessionId = value;
            }
        }
        [DataMember]
        public int OrganisationId
        {
            get { return _organisationId; }
            set
            {
                AssertNotFreeze();
                _organisationId = value;
            }
        }
        [DataMember]
        public string OrganisationName
        {
            get { return _organisationName; }
            set
            {
                AssertNotFreeze();
                _organisationName = value;
            }
        }
        [DataMember]
        public string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                AssertNotFreeze();
                _connectionString = value;
            }
        }
        [DataMember]
        public string OperatorCardCode {
            get
            {
                return _opCard;
            }
            set
            {
                AssertNotFreeze();
                _opCard = value;
            }
        }
        /// <summary>
        /// It has no DataMember, so the frozen state is not part of the data contract.
        /// </summary>
        public bool IsFrozen {
            get
            {
                return _isFrozen;
            }
        }
        [DataMember]
        public int GeographyId {
            get
            {
                return _geographyId;
            }
            set
            {
                AssertNotFreeze();
                _geographyId = value;
            }
        }
        [DataMember]
        public bool IsCashierWaitingAllowed {
            get
            {
                return _isCashierWaitingAllowed;
            }
            set
            {
                AssertNotFreeze();
                _isCashierWaitingAllowed = value;
            }
        }

        /// <summary>
        /// One-way: nothing in the class unfreezes an instance.
        /// </summary>
        public void Freeze()
        {
            _isFrozen = true;
        }

        private void AssertNotFreeze()
        {
            if (IsFrozen)
                throw new InvalidOperationException("Объект заморожен");
        }

        /// <summary>
        /// The untyped ICloneable member forwards to the typed Clone.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }


        /// <summary>
        /// Map.ObjectToObject copies the property values into a new, unfrozen instance, so its
        /// setters accept them. The flag is then cleared explicitly, so the copy is editable even
        /// when the source was frozen.
        /// </summary>
        public SessionDesc Clone()
        {
            var result = new SessionDesc();
            Map.ObjectToObject(this, result);
            result._isFrozen = false;
            return result;
        }
    }
}
