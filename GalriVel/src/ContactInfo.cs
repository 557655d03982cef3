/*
 * Groups the phone numbers, email, address, city, state and GPS coordinates of one contact record
 * into a serializable data contract, each value held in a private field behind a [DataMember]
 * property. Nullable ids and coordinates let an absent value travel as null rather than as zero.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    [DataContract]
    public class ContactInfo
    {
        int? contactInfoId, locationId;
        string phoneNo1, phoneNo2, phoneNo3, email, address, city, state;
        /// <summary>
        /// Decimal keeps the coordinates exact in base ten, so a value such as 12.345678
        /// round-trips without binary floating-point drift.
        /// </summary>
        decimal? gpsLattitude, gpsLongitude;

        #region Public Properties

        [DataMember]
        public int? ContactInfoId
        {
            get { return contactInfoId; }
            set { contactInfoId = value; }
        }

        [DataMember]
        public string PhoneNo1
        {
            get { return phoneNo1; }
            set { phoneNo1 = value; }
        }


        /// <summary>
        /// PhoneNo1 through PhoneNo3 are independent slots; nothing orders them or requires the
        /// earlier ones to be filled first.
        /// </summary>
        [DataMember]
        public string PhoneNo2
        {
            get { return phoneNo2; }
            set { phoneNo2 = value; }
        }

        [DataMember]
        public string PhoneNo3
        {
            get { return phoneNo3; }
            set { phoneNo3 = value; }
        }

        [DataMember]
        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        [DataMember]
        public string Address
        {
            get { return address; }
            set { address = value; }
        }

        [DataMember]
        public decimal? GPSLattitude
        {
            get { return gpsLattitude; }
            set { gpsLattitude = value; }
        }

        [DataMember]
        public decimal? GPSLongitude
        {
            get { return gpsLongitude; }
            set { gpsLongitude = value; }
        }

        [DataMember]
        public int? LocationId
        {
            get { return locationId; }
            set { locationId = value; }
        }

        [DataMember]
        public string City
        {
            get { return city; }
            set { city = value; }
        }

        [DataMember]
        public string State
        {
            get { return state; }
            set { state = value; }
        }

        #endregion

        /// <summary>
        /// Leaves every field null, so a new instance has no id until one is assigned.
        /// </summary>
        public ContactInfo()
        {

        }
    }
}
