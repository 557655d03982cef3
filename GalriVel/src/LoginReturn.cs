/*
 * Bundles what a login hands back: a success-with-temporary-password flag, the user, the session,
 * a list of goal settings and a list of notifications.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PivotalData;

namespace GalriVel
{
	[DataContract]
    public class LoginReturn
    {
        [DataMember]
        public bool IsSucessWithTempPassword = false;


		private User _User;        [DataMember]
		public User User
		{
			get { return _User; }
			set { _User = value; }
		}

		private Session _Session;        [DataMember]
		public Session Session
		{
			get { return _Session; }
			set { _Session = value; }
		}
        
        private List<GoalSettings> _GoalSettings;        [DataMember]
        public List<GoalSettings> GoalSettings       
		{
			get { return _GoalSettings; }
			set { _GoalSettings = value; }
		}

        private List<Notification> _Notifications;        [DataMember]
        public List<Notification> Notifications       
        {
        	get { return _Notifications; }
        	set { _Notifications = value; }
        }

        /// <summary>
        /// Starts both lists empty so a caller can add to them without a null check.
        /// DataContractSerializer does not run constructors or field initializers, so a received
        /// instance missing these members holds null lists.
        /// </summary>
        public LoginReturn()
        {
            this.GoalSettings = new List<GoalSettings>();
            this.Notifications = new List<Notification>();
        }
    }
}
