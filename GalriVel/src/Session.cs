/*
 * Data-contract record tying a string session id to an integer user id and a start value kept as
 * text; properties pass values straight through to their fields.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class Session
    {
        private string _SessionId;
        private int _UserId;
        private string _Start;

        [DataMember]
        public string SessionId {
            get { return _SessionId; }
            set { _SessionId = value; }
        }

        [DataMember]
        public int UserId {
            get { return _UserId; }
            set { _UserId = value; }
        }

        [DataMember]
        public string Start {
            get { return _Start; }
            set { _Start = value; }
        }

    }
}
