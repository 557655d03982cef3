/*
 * Carries an account's identity, profile, body measurements, location, social counts and linked
 * collections as one data-contract object whose properties simply read and write private fields.
 * Dates and times are held as strings, and nullable fields let a missing value stay distinct from
 * zero or false. Clone gives a member-by-member copy. IsEqualEditProfile compares two instances on
 * a fixed set of thirteen profile fields, parsing DateOfBirth on each call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace GalriVel {
    [DataContract]
    public class User {

        private int? _UserId;
        private string _Email;
        private string _Token;
        private string _SubscriptionExpiration;
        private bool? _IsActive;
        private string _Password;
        /// <summary>
        /// Plain byte rather than byte?, so an unset value reads as 0 and cannot be told apart from
        /// an explicit 0; UserTypeId, PopulationsCount and FriendsCount behave the same way.
        /// </summary>
        private byte _ProviderId;
        private byte _UserTypeId;
        private int? _ProfileId;
        private string _ProfileName;
        private string _About;
        /// <summary>
        /// Gender and IsPublic are tri-state: true, false or null. IsEqualEditProfile treats null
        /// as different from false.
        /// </summary>
        private bool? _Gender;
        private bool? _IsPublic;
        /// <summary>
        /// Metric and imperial heights, like the two weights, are stored side by side with nothing
        /// here keeping them in step. IsEqualEditProfile checks each one separately, so changing
        /// only one is enough to make two users differ.
        /// </summary>
        private decimal? _HeightMetric;
        private decimal? _HeightImperial;
        private string _FirstName;
        private string _LastName;
        private string _MiddleName;
        private string _Prefix;
        private string _Suffix;
        /// <summary>
        /// Stored as text. IsEqualEditProfile parses it with Convert.ToDateTime under the current
        /// culture, so it must be null or in a form that culture accepts.
        /// </summary>
        private string _DateOfBirth;
        private decimal? _WeightMetric;
        private decimal? _WeightImperial;
        private int? _LocationId;
        private string _City;
        private string _State;
        private int? _FitnessProfileId;
        private List<Device> _Devices;
        private string _RegistrationDate;
        private int _PopulationsCount;
        private int _FriendsCount;
        private byte? _RelationshipToUser;
        private List<MiniUser> _FriendsFriends;
        private List<MiniGroup> _FriendsGroups;
        private GoalOverview _GoalsOverview;
        private string _UserPic;
        private string _AppAccessDeviceToken;
        private byte? _AppAccessDeviceType;
        private string _LastDeviceSyncTime;

        [DataMember]
        public int? UserId {
            get { return _UserId; }
            set { _UserId = value; }
        }

        [DataMember]
        public string Email {
            get { return _Email; }
            set { _Email = value; }
        }

        [DataMember]
        public string Token {
            get { return _Token; }
            set { _Token = value; }
        }

        [DataMember]
        public string SubscriptionExpiration {
            get { return _SubscriptionExpiration; }
            set { _SubscriptionExpiration = value; }
        }

        [DataMember]
        public bool? IsActive {
            get { return _IsActive; }
            set { _IsActive = value; }
        }

        [DataMember]
        public string Password {
            get { return _Password; }
            set { _Password = value; }
        }

        [DataMember]
        public byte ProviderId {
            get { return _ProviderId; }
            set { _ProviderId = value; }
        }

        [DataMember]
        public byte UserTypeId {
            get { return _UserTypeId; }
            set { _UserTypeId = value; }
        }

        [DataMember]
        public int? ProfileId {
            get { return _ProfileId; }
            set { _ProfileId = value; }
        }

        [DataMember]
        public string ProfileName {
            get { return _ProfileName; }
            set { _ProfileName = value; }
        }

        [DataMember]
        public string About {
            get { return _About; }
            set { _About = value; }
        }

        [DataMember]
        public bool? Gender {
            get { return _Gender; }
            set { _Gender = value; }
        }

        [DataMember]
        public bool? IsPublic {
            get { return _IsPublic; }
            set { _IsPublic = value; }
        }

        [DataMember]
        public decimal? HeightMetric {
            get { return _HeightMetric; }
            set { _HeightMetric = value; }
        }

        [DataMember]
        public decimal? HeightImperial {
            get { return _HeightImperial; }
            set { _HeightImperial = value; }
        }

        [DataMember]
        public string FirstName {
            get { return _FirstName; }
            set { _FirstName = value; }
        }

        [DataMember]
        public string LastName {
            get { return _LastName; }
            set { _LastName = value; }
        }

        [DataMember]
        public string MiddleName {
            get { return _MiddleName; }
            set { _MiddleName = value; }
        }

        [DataMember]
        public string Prefix {
            get { return _Prefix; }
            set { _Prefix = value; }
        }

        [DataMember]
        public string Suffix {
            get { return _Suffix; }
            set { _Suffix = value; }
        }

        [DataMember]
        public string DateOfBirth {
            get { return _DateOfBirth; }
            set { _DateOfBirth = value; }
        }

        [DataMember]
        public decimal? WeightMetric {
            get { return _WeightMetric; }
            set { _WeightMetric = value; }
        }

        [DataMember]
        public decimal? WeightImperial {
            get { return _WeightImperial; }
            set { _WeightImperial = value; }
        }

        [DataMember]
        public int? LocationId {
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

        [DataMember]
        public int? FitnessProfileId {
            get { return _FitnessProfileId; }
            set { _FitnessProfileId = value; }
        }

        [DataMember]
        public List<Device> Devices {
            get { return _Devices; }
            set { _Devices = value; }
        }
        [DataMember]
        public string RegistrationDate
        {
            get { return _RegistrationDate; }
            set { _RegistrationDate = value; }
        }

        [DataMember]
        public int PopulationsCount {
            get { return _PopulationsCount; }
            set { _PopulationsCount = value; }
        }

        [DataMember]
        public int FriendsCount {
            get { return _FriendsCount; }
            set { _FriendsCount = value; }
        }

        [DataMember]
        public byte? RelationshipToUser {
            get { return _RelationshipToUser; }
            set { _RelationshipToUser = value; }
        }

        [DataMember]
        public List<MiniUser> FriendsFriends {
            get { return _FriendsFriends; }
            set { _FriendsFriends = value; }
        }

        [DataMember]
        public List<MiniGroup> FriendsGroups {
            get { return _FriendsGroups; }
            set { _FriendsGroups = value; }
        }

        [DataMember]
        public GoalOverview GoalsOverview
        {
            get { return _GoalsOverview; }
            set { _GoalsOverview = value; }
        }

        [DataMember]
        public string UserPic {
            get { return _UserPic; }
            set { _UserPic = value; }
        }

        [DataMember]
        public string AppAccessDeviceToken
        {
            get { return _AppAccessDeviceToken; }
            set { _AppAccessDeviceToken = value; }
        }

        [DataMember]
        public byte? AppAccessDeviceType
        {
            get { return _AppAccessDeviceType; }
            set { _AppAccessDeviceType = value; }
        }
        [DataMember]
        public string LastDeviceSyncTime
        {
            get { return _LastDeviceSyncTime; }
            set { _LastDeviceSyncTime = value; }
        }

        /// <summary>
        /// Shallow copy of the object
        /// </summary>
        public User Clone() {
            // MemberwiseClone copies each field as is, so Devices, FriendsFriends, FriendsGroups
            // and GoalsOverview still point at the same objects in both copies. Adding a Device to
            // the clone's list also shows up in the original's, so assign a new list to the clone
            // before changing it.
            return (User)this.MemberwiseClone();
        }

        /// <summary>
        /// Compares the existing object with the to attributes of the new object in terms of Edit My Profile
        /// </summary>
        public bool IsEqualEditProfile(User anotherUser) {
            // anotherUser must not be null, because its members are read straight away. Static
            // Object.Equals treats two nulls as equal and a null against a value as unequal.
            // Strings compare ordinally, so "smith" and "Smith" count as a change.
            if (!Object.Equals(About, anotherUser.About))
                return false;
            if (!Object.Equals(FirstName, anotherUser.FirstName))
                return false;
            if (!Object.Equals(LastName, anotherUser.LastName))
                return false;
            // Both sides go through Convert.ToDateTime and are cut to .Date, so time of day is
            // ignored: "1990-05-01" and "1990-05-01 18:30" compare equal. A null string becomes
            // DateTime.MinValue, so two nulls match while null against a real date does not. A
            // string the culture cannot parse throws FormatException instead of returning false.
            if (!Object.Equals(Convert.ToDateTime(DateOfBirth).Date, Convert.ToDateTime(anotherUser.DateOfBirth).Date))
                return false;
            if (!Object.Equals(Gender, anotherUser.Gender))
                return false;
            // The nullable decimals are boxed before comparing. Decimal equality goes by numeric
            // value, so 70.5 and 70.50 match, while null against any number does not.
            if (!Object.Equals(HeightImperial, anotherUser.HeightImperial))
                return false;
            if (!Object.Equals(HeightMetric, anotherUser.HeightMetric))
                return false;
            if (!Object.Equals(WeightImperial, anotherUser.WeightImperial))
                return false;
            if (!Object.Equals(WeightMetric, anotherUser.WeightMetric))
                return false;
            // City and State are compared as strings held on the user itself; LocationId is not
            // checked, so a changed id with the same names still counts as equal.
            if (!Object.Equals(City, anotherUser.City))
                return false;
            if (!Object.Equals(State, anotherUser.State))
                return false;
            if (!Object.Equals(UserPic, anotherUser.UserPic))
                return false;
            if (!Object.Equals(IsPublic, anotherUser.IsPublic))
                return false;

            // Reached only when all thirteen checks pass. Members not listed, such as Email,
            // MiddleName or Devices, never affect the result.
            return true;
        }
    }
}
