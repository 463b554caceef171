/*
 * Links a Note to a user and a long time value.
 */
namespace XamarinAlrelioCore.models
{
    public class Notification
    {
        public long time { get; set; }
        public string user { get; set; }
        public Note note { get; set; }
    }
}
