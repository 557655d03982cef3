/*
 * Describes one notification: its id, text, type, time text and added-on time, callback
 * parameters, a thumbnail, the poster and the target. Poster and target are each split into
 * several nullable ids, so any mix of user, population or pharmacy ids can be set or left null.
 * TargetAll and TargetPopulationAdmins are flags, and TargetApp holds a byte app code. The class
 * only stores these values and holds no rule on which combinations are valid.
 */
using System.Runtime.Serialization;
using PivotalData;

namespace GalriVel
{
    [DataContract]
    public class Notification
    {
        private string _TimeText;       [DataMember]
        public string TimeText
        {
            get { return _TimeText; }
            set { _TimeText = value; }
        }
        /// <summary>
        /// NotificationID is nullable, so an instance can exist before it has an id; code keyed on
        /// the id must handle null.
        /// </summary>
        private long? _NotificationID;        [DataMember]
        public long? NotificationID
        {
            get { return _NotificationID; }
            set { _NotificationID = value; }
        }

        private string _AddedOn;        [DataMember]
        public string AddedOn
        {
            get { return _AddedOn; }
            set { _AddedOn = value; }
        }

        private string _Text;        [DataMember]
        public string Text
        {
            get { return _Text; }
            set { _Text = value; }
        }

        private int _NotificationTypeID;        [DataMember]
        public int NotificationTypeID
        {
            get { return _NotificationTypeID; }
            set { _NotificationTypeID = value; }
        }

        /// <summary>
        /// CallbackParams is an opaque string here; its format is defined by whoever sets and reads
        /// it.
        /// </summary>
        private string _CallbackParams;        [DataMember]
        public string CallbackParams
        {
            get { return _CallbackParams; }
            set { _CallbackParams = value; }
        }

        private string _Thumbnail;        [DataMember]
        public string Thumbnail
        {
            get { return _Thumbnail; }
            set { _Thumbnail = value; }
        }

        private int? _PosterUserID;        [DataMember]
        public int? PosterUserID
        {
            get { return _PosterUserID; }
            set { _PosterUserID = value; }
        }

        private int? _PosterPopulationID;        [DataMember]
        public int? PosterPopulationID
        {
            get { return _PosterPopulationID; }
            set { _PosterPopulationID = value; }
        }

        private int? _PosterPharmacyID;        [DataMember]
        public int? PosterPharmacyID
        {
            get { return _PosterPharmacyID; }
            set { _PosterPharmacyID = value; }
        }

        private int? _TargetUserID;        [DataMember]
        public int? TargetUserID
        {
            get { return _TargetUserID; }
            set { _TargetUserID = value; }
        }

        private int? _TargetPopulationID;        [DataMember]
        public int? TargetPopulationID
        {
            get { return _TargetPopulationID; }
            set { _TargetPopulationID = value; }
        }

        /// <summary>
        /// TargetPopulationAdmins is a nullable bool with three states (true, false, unset), while
        /// TargetAll is a plain bool that defaults to false.
        /// </summary>
        private bool? _TargetPopulationAdmins;        [DataMember]
        public bool? TargetPopulationAdmins
        {
            get { return _TargetPopulationAdmins; }
            set { _TargetPopulationAdmins = value; }
        }

        private bool _TargetAll;        [DataMember]
        public bool TargetAll
        {
            get { return _TargetAll; }
            set { _TargetAll = value; }
        }

        private byte? _TargetApp;        [DataMember]
        public byte? TargetApp
        {
            get { return _TargetApp; }
            set { _TargetApp = value; }
        }
    }
}
