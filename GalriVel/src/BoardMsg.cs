/*
 * Carries one message-board post as a data contract: the post's long id, the population and user
 * ids it belongs to, its text and a posting time kept as plain text. Only the five [DataMember]
 * properties are serialized, and nothing here validates or links the ids.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class BoardMsg
    {
        /// <summary>
        /// Backing field for BoardMsgId; the wire name comes from the property, not from this
        /// field.
        /// </summary>
        long index;
        int populationId, userId;
        string message, postedOn;

        #region Public Propeties

        [DataMember]
        public long BoardMsgId
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        [DataMember]
        public int PopulationId
        {
            get
            {
                return populationId;
            }
            set
            {
                populationId = value;
            }
        }

        [DataMember]
        public int UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }

        [DataMember]
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }

        [DataMember]
        public string PostedOn
        {
            get
            {
                return postedOn;
            }
            set
            {
                postedOn = value;
            }
        }
        #endregion

        public BoardMsg()
        {

        }
    }
}
