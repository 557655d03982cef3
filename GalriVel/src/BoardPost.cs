/*
 * Carries one board message as a data contract: the poster's id, thumbnail and profile name, plus
 * the message id, population id, text and posting time. Each private field backs a public
 * property. The [DataMember] written after each field applies to the property that follows, so the
 * properties are what the serializer reads and writes.
 */
using System.Runtime.Serialization;
using PivotalData;

namespace GalriVel
{
		[DataContract]
	    public class BoardPost
	    {
			private int _UserId;        [DataMember]
			public int UserId
			{
				get { return _UserId; }
				set { _UserId = value; }
			}

			private string _UserPicThumbnail;        [DataMember]
			public string UserPicThumbnail
			{
				get { return _UserPicThumbnail; }
				set { _UserPicThumbnail = value; }
			}

			private string _ProfileName;        [DataMember]
			public string ProfileName
			{
				get { return _ProfileName; }
				set { _ProfileName = value; }
			}

			private long _BoardMsgId;        [DataMember]
			public long BoardMsgId
			{
				get { return _BoardMsgId; }
				set { _BoardMsgId = value; }
			}

			private int _PopulationId;        [DataMember]
			public int PopulationId
			{
				get { return _PopulationId; }
				set { _PopulationId = value; }
			}

			private string _Message;        [DataMember]
			public string Message
			{
				get { return _Message; }
				set { _Message = value; }
			}

			/// <summary>
			/// PostedOn is kept as a string, so its format is whatever the producer wrote; nothing
			/// here parses or checks it.
			/// </summary>
			private string _PostedOn;        [DataMember]
			public string PostedOn
			{
				get { return _PostedOn; }
				set { _PostedOn = value; }
			}
	    }
}
