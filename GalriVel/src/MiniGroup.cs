/*
 * Gives a compact, serializable view of a group: id, name, member and invite counts, thumbnail,
 * goal types, a status byte, a MiniUser summary of the leader, three behaviour flags and a
 * description. Several properties expose fields under other names (strength as MembersCount, pic
 * as GroupPicThumbnail, invited as UsersInvited, isApproveMembers as ApproveNewUsers), and the
 * wire names follow the properties.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class MiniGroup
    {
        #region Private Fields

        int GROUPID, strength, goalCnt, invited;
        string name, pic;
        MiniUser leader;
        bool isPublic, isMsgBoardLocked, isApproveMembers;
        string description;

        #endregion //end of Private Fields

        #region Public Properties
        [DataMember]
        public int GroupId
        {
            get { return GROUPID; }
            set { GROUPID = value; }
        }
        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        [DataMember]
        public int MembersCount
        {
            get { return strength; }
            set { strength = value; }
        }
        [DataMember]
        public string GroupPicThumbnail
        {
            get { return pic; }
            set { pic = value; }
        }

        [DataMember]
        public List<byte> GoalTypes { get; set; }
        /// <summary>
        /// Nullable, so null means no status was supplied, as distinct from any numeric status.
        /// </summary>
        [DataMember]
        public byte? UsersStatus { get; set; }
        [DataMember]
        public MiniUser Leader
        {
            get { return leader; }
            set { leader = value; }
        }
        [DataMember]
        public bool IsPublic
        {
            get { return isPublic; }
            set { isPublic = value; }
        }
        [DataMember]
        public bool MsgBoardLocked
        {
            get { return isMsgBoardLocked; }
            set { isMsgBoardLocked = value; }
        }
        [DataMember]
        public bool ApproveNewUsers
        {
            get { return isApproveMembers; }
            set { isApproveMembers = value; }
        }

        [DataMember]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        [DataMember]
        public int UsersInvited
        {
            get { return invited; }
            set { invited = value; }
        }

        #endregion

        #region Public Methods

        //Constructor
        public MiniGroup()
        {
            // Only instances built with new start with an empty GoalTypes list;
            // DataContractSerializer does not run constructors, so a deserialized instance holds
            // whatever list the payload carried, or null if it carried none.
            GoalTypes = new List<byte>();
        }
        #endregion //end of Public Methods
    }
}
