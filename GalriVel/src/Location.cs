/*
 * Plain data-contract record pairing a location id with a city and a state string; each property
 * just reads or writes its private field with no checks.
 */
using System.Runtime.Serialization;

namespace GalriVel {
    [DataContract]
    public class Location {
        private int _LocationId;
        private string _City;
        private string _State;

        [DataMember]
        public int LocationId {
            get { return _LocationId; }
            set { _LocationId = value; }
        }

        [DataMember]
        public string City {
            get { return _City; }
            set { _City = value; }
        }

        [DataMember]
        public string State {
            get { return _State; }
            set { _State = value; }
        }

    }
}
