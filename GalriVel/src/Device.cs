/*
 * Data-contract record for a device: nullable id, type id, code, active flag and optional order
 * link, with each property passing straight through to its private field.
 */
using System.Runtime.Serialization;

namespace GalriVel {
    [DataContract]
    public class Device {
        private int? _DeviceId;
        private int _DeviceTypeId;
        private string _DeviceCode;
        private bool _IsActive;
        private int? _PillOrganiserOrderId;
        private string _bluetoothAddress;

        [DataMember]
        public int? DeviceId {
            get { return _DeviceId; }
            set { _DeviceId = value; }
        }

        [DataMember]
        public int DeviceTypeId {
            get { return _DeviceTypeId; }
            set { _DeviceTypeId = value; }
        }

        [DataMember]
        public string DeviceCode {
            get { return _DeviceCode; }
            set { _DeviceCode = value; }
        }

        [DataMember]
        public bool IsActive {
            get { return _IsActive; }
            set { _IsActive = value; }
        }

        [DataMember]
        public int? PillOrganiserOrderId {
            get { return _PillOrganiserOrderId; }
            set { _PillOrganiserOrderId = value; }
        }

        /// <summary>
        /// Has no DataMember attribute, and because the class is marked DataContract,
        /// DataContractSerializer skips it. The address is lost when an instance is serialized and
        /// stays null after deserialization.
        /// </summary>
        public string bluetoothAddress {
            get { return _bluetoothAddress; }
            set { _bluetoothAddress = value; }
        }

    }
}
