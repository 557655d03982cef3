/*
 * Pairs a date with the last sync date, both as strings, for data-contract serialization.
 */
using System.Runtime.Serialization;

namespace GalriVel
{
    /// <summary>
    /// sync date object
    /// </summary>
    [DataContract]
    public class SyncDate
    {
        /// <summary>
        /// These are public fields rather than properties, and DataMember accepts either.
        /// </summary>
        [DataMember]
        public string Date;
        [DataMember]
        public string LastSynDate;

        /// <summary>
        /// Leaves both fields null.
        /// </summary>
        public SyncDate()
        {
        }
        /// <summary>
        /// Assigns the arguments exactly as given, with no parsing or null check.
        /// </summary>
        public SyncDate(string _date, string _lastSyncDate)
        {
            this.Date = _date;
            this.LastSynDate = _lastSyncDate;
        }
    }
}
