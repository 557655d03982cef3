/*
 * Describes a population with its identity, settings, admin and flattened contact details as one
 * serializable data contract, and adds a shallow Clone and a comparison of editable settings. A
 * caller can clone an instance, change the copy, and call IsEqualEditTeam against the original to
 * tell whether Name, Description, IsPublic, ApproveMembers or MsgBoardLocked changed. AdminId and
 * Admin are both carried, and the contact fields duplicate ContactInfo's, without this class
 * keeping either pair in step.
 */
using System;
using System.Runtime.Serialization;


namespace GalriVel
{
    [DataContract]
    public class Population
    {
        int? populationId, contactInfoId, populationAppId;
        string name, description, dateCreated, populationPic;
        /// <summary>
        /// The initializer runs only for instances built with new; a deserialized instance takes
        /// MemberCount from the payload, or 0 if absent, since 0 is also the int default.
        /// </summary>
        int membersCount = 0;
        bool isPublic, isFollowOnly, msgBoardLocked, approveMembers;
        MiniUser admin;
        byte? usersStatus;
        bool? usersReceiveMsgNotfFlag;
        bool isTeamOpen = false;

        #region Public Properties

        /// <summary>
        /// population or app identifier
        /// </summary>
        [DataMember]
        public int? PopulationId
        {
            get { return populationId; }
            set { populationId = value; }
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [DataMember]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        [DataMember]
        public int? ContactInfoId
        {
            get { return contactInfoId; }
            set { contactInfoId = value; }
        }

        [DataMember]
        public string DateCreated
        {
            get { return dateCreated; }
            set { dateCreated = value; }
        }

        [DataMember]
        public int MemberCount
        {
            get { return membersCount; }
            set { membersCount = value; }
        }

        [DataMember]
        public string PopulationPic
        {
            get { return populationPic; }
            set { populationPic = value; }
        }

        [DataMember]
        public int? PopulationAppId
        {
            get { return populationAppId; }
            set { populationAppId = value; }
        }

        [DataMember]
        public bool IsPublic
        {
            get { return isPublic; }
            set { isPublic = value; }
        }

        [DataMember]
        public bool IsFollowOnly
        {
            get { return isFollowOnly; }
            set { isFollowOnly = value; }
        }

        /// <summary>
        /// AdminId and the Admin summary below are separate members, and nothing here keeps AdminId
        /// equal to Admin.UserId.
        /// </summary>
        [DataMember]
        public int? AdminId { get; set; }

        [DataMember]
        public bool MsgBoardLocked
        {
            get { return msgBoardLocked; }
            set { msgBoardLocked = value; }
        }

        [DataMember]
        public bool ApproveMembers
        {
            get { return approveMembers; }
            set { approveMembers = value; }
        }

        #region ContactInfo properies in same order they appear in SQL table, need to use a serializer other than DataContract serializer to skip easily

        /// <summary>
        /// These mirror ContactInfo's fields minus its id; ContactInfoId above is the only link
        /// back to a ContactInfo record.
        /// </summary>
        [DataMember]
        public string PhoneNo1 { get; set; }
        [DataMember]
        public string PhoneNo2 { get; set; }
        [DataMember]
        public string PhoneNo3 { get; set; }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string Address { get; set; }
        [DataMember]
        public decimal? GPSLattitude { get; set; }
        [DataMember]
        public decimal? GPSLongitude { get; set; }
        [DataMember]
        public int? LocationId { get; set; }
        [DataMember]
        public string City { get; set; }
        [DataMember]
        public string State { get; set; }

        #endregion

        [DataMember]
        public MiniUser Admin
        {
            get { return admin; }
            set { admin = value; }
        }

        [DataMember]
        public byte? UsersStatus
        {
            get { return usersStatus; }
            set { usersStatus = value; }
        }

        [DataMember]
        public bool? UsersReceiveMsgNotfFlag
        {
            get { return usersReceiveMsgNotfFlag; }
            set { usersReceiveMsgNotfFlag = value; }
        }

        [DataMember]
        public bool IsOpen
        {
            get { return isTeamOpen; }
            set { isTeamOpen = value; }
        }

        #endregion

        public Population()
        {

        }

        #region Public Methods

        /// <summary>
        /// Do not use binary sedialization, since this object needs to be blazing fast. Hence, this compissive one level deep clone.
        /// Clone initializes only primitive type objects and copies the resdt by reference.
        /// </summary>
        /// <returns>Clone of this object, with only primitives in the clone intialized and rest referenced to current object within this object.</returns>
        public Population Clone()
        {
            // MemberwiseClone copies every field value, so ints, bools and nullables are
            // independent in the copy, while Admin and the strings point at the same objects;
            // changing clone.Admin.FullName also changes the original's Admin. The as-cast yields
            // no null here because the copy has this object's runtime type.
            return this.MemberwiseClone() as Population;
        }

        /// <summary>
        /// Compares only the five settings below and ignores everything else, so two populations
        /// with different ids or member counts still count as equal. anotherTeam must not be null,
        /// or reading its Name throws NullReferenceException.
        /// </summary>
        public bool IsEqualEditTeam(Population anotherTeam)
        {
            // Object.Equals returns true when both strings are null, false when only one is, and
            // otherwise compares ordinally and case-sensitively, so "Run" against "run" is false.
            if (!Object.Equals(this.Name, anotherTeam.Name))
                return false;

            if (!Object.Equals(this.Description, anotherTeam.Description))
                return false;

            // The bools are boxed and compared by value, so true against true counts as equal.
            if (!Object.Equals(this.IsPublic, anotherTeam.IsPublic))
                return false;

            if (!Object.Equals(this.ApproveMembers, anotherTeam.ApproveMembers))
                return false;

            if (!Object.Equals(this.MsgBoardLocked, anotherTeam.MsgBoardLocked))
                return false;

            return true; //if we get through all the gauntlet above, dear sir or ma'am, we are all alright
        }

        #endregion
    }
}
