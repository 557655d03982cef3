/*
 * Plain data holder for one inbox message, with its display texts, read and selection state, and
 * its time already formatted as text.
 */
namespace DalveTia.Models
{
    public class InboxModel
    {
        public  long? Id { get; set; }
        public long  NotificationId { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string Body { get; set; }
        public int MessageType { get; set; }
        public bool IsRead { get; set; }
        public string TimeString { get; set; }
        public bool IsSelected { get; set; }
    }
}
