/*
 * AbstractJson subtype holding a path, key, url and a long expiredTime.
 */
namespace XamarinAlrelioCore.representations
{
    public class PresignUrlResponse : AbstractJson
    {
        public string path { get; set; }
        public string key { get; set; }
        public string url { get; set; }
        public long expiredTime { get; set; }
    }
}
