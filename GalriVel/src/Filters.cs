/*
 * Groups the request filter contracts as nested classes of Filters. GenericFilter holds the window
 * size, the window offset and a flag to skip windowing. Every other filter derives from it and
 * adds its own criteria, so a serialized filter carries the three base members plus its own.
 * Nothing here checks or applies the values; they are only carried.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PivotalData;

namespace GalriVel
{
    public class Filters
    {

        [DataContract]
        public class GenericFilter
        {
            [DataMember]
            public int WindowSize;
            [DataMember]
            public int WindowOffset;

            [DataMember]
            public bool NoWindowFilter;
        }

        [DataContract]
        [KnownType(typeof(GenericFilter))]
        public class MeasurementsFilter : GenericFilter
        {
            [DataMember]
            public List<int> Users;
            [DataMember]
            public string StartDate;
            [DataMember]
            public string EndDate;
            [DataMember]
            public byte? MeasurementSubtype;
            [DataMember]
            public byte? MeasurementType;
            [DataMember]
            public byte? GoalType;

            /// <summary>
            /// Starts Users as an empty list so code building a filter can add ids at once.
            /// DataContractSerializer does not call this constructor when reading, so a received
            /// filter with no Users member leaves it null.
            /// </summary>
            public MeasurementsFilter() //constructor
            {
                this.Users = new List<int>();

            }
        }

        [DataContract]
        [KnownType(typeof(GenericFilter))]
        public class GroupFilter : GenericFilter
        {
            [DataMember]
            public string TheString;

            [DataMember]
            public byte CallerApp;

            /// <summary>
            /// IsPublic is a byte rather than a bool, so any value from 0 to 255 can arrive; it
            /// defaults to 0 when unset.
            /// </summary>
            [DataMember]
            public byte IsPublic;

            [DataMember]
            public List<byte> GoalTypes;
        }

        [DataContract]
        [KnownType(typeof(GenericFilter))]
        public class ProfileFilter : GenericFilter
        {
            [DataMember]
            public string TheString;

            [DataMember]
            public byte CallerApp;

            [DataMember]
            public int ExcludedUserID;
        }

        [KnownType(typeof(GenericFilter))]
        [DataContract]
        public class BoardMsgFilter : GenericFilter
        {
            [DataMember]
            public int GroupId;
        }

       [DataContract]
       [KnownType(typeof(GenericFilter))]
       public class NotificationsFilter : GenericFilter
       {
           [DataMember]
           public int UserId;

           [DataMember]
           public string LastSyncTime;

           [DataMember]
           public byte CallerApp;
       }
    }
}
