/*
 * Carries a sign-in request as a data contract: an email, the secret given to the constructor, the
 * calling app's name, a last-sync time as text, and a device token and type. Every field is
 * serialized through its [DataMember] property.
 */
using System.Runtime.Serialization;


namespace GalriVel
{
    [DataContract]
    public class Login
    {
        string email, otherTruth, callerApp, lastSyncTime, appAccessDeviceToken;
        byte? appAccessDeviceType;

        [DataMember]
        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        [DataMember]
        public string OtherTruth
        {
            get { return otherTruth; }
            set { otherTruth = value; }
        }

        [DataMember]
        public string CallerApp
        {
            get { return callerApp; }
            set { callerApp = value; }
        }

        [DataMember]
        public string LastSyncTime
        {
            get { return lastSyncTime; }
            set { lastSyncTime = value; }
        }

        [DataMember]
        public string AppAccessDeviceToken
        {
            get { return appAccessDeviceToken; }
            set { appAccessDeviceToken = value; }
        }

        [DataMember]
        public byte? AppAccessDeviceType
        {
            get { return appAccessDeviceType; }
            set { appAccessDeviceType = value; }
        }

        /// <summary>
        /// Leaves all values null for callers that fill the properties one by one.
        /// </summary>
        public Login()
        {

        }

        /// <summary>
        /// Stores the pPassword argument in OtherTruth and wraps the device type as a nullable
        /// byte; LastSyncTime and AppAccessDeviceToken stay null until set.
        /// </summary>
        public Login(string pEmail, string pPassword, string pCallerApp, byte pAppAccessDeviceType)
        {
            Email = pEmail;
            OtherTruth = pPassword;
            CallerApp = pCallerApp;
            AppAccessDeviceType = pAppAccessDeviceType;
        }
    }
}
