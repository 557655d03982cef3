/*
 * Summarizes one user as a data contract: id, thumbnail, profile and full names, about text, a
 * nullable score, a visibility flag, a nullable relationship code and a Location. Each value sits
 * in a private field behind a [DataMember] property, and MiniGroup and Population embed this type
 * as their leader and admin.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class MiniUser
    {
        int userId;
        byte? relationshipToUser;
        string userPicThumbnail;
        string profileName;
        string about;
        decimal? score;
        string fullName;
        bool isPublic;
        /// <summary>
        /// Serialized as a nested object, so the Location type must itself be serializable by the
        /// data contract serializer or writing a MiniUser fails.
        /// </summary>
        Location location;

        [DataMember]
        public int UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        [DataMember]
        public string UserPicThumbnail
        {
            get { return userPicThumbnail; }
            set { userPicThumbnail = value; }
        }

        [DataMember]
        public string ProfileName
        {
            get { return profileName; }
            set { profileName = value; }
        }

        [DataMember]
        public string About
        {
            get { return about; }
            set { about = value; }
        }

        [DataMember]
        public byte? RelationshipToUser
        {
            get { return relationshipToUser; }
            set { relationshipToUser = value; }
        }

        [DataMember]
        public decimal? Score
        {
            get { return score; }
            set { score = value; }
        }

        [DataMember]
        public string FullName
        {
            get { return fullName; }
            set { fullName = value; }
        }

        [DataMember]
        public bool IsPublic
        {
            get { return isPublic; }
            set { isPublic = value; }
        }

        [DataMember]
        public Location Location
        {
            get { return location; }
            set { location = value; }
        }

        public MiniUser()
        {

        }
    }
}
