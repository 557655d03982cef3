/*
 * Table row for a device, keyed by an auto-incremented id, with its type, code and active flag.
 */
using Android.Graphics;
using SQLite;

namespace DalveTia
{
    public class DbDevice
    {
        [PrimaryKey]
        [AutoIncrement]
        public int DeviceId { get; set; }
        public int DeviceTypeId { get; set; }
        public string DeviceCode { get; set; }
        public bool IsActive { get; set; }
    }
}
