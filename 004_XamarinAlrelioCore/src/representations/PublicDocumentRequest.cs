/*
 * AbstractJson request holding a key, a size and an expiredTime.
 */
using System;

namespace XamarinAlrelioCore.representations
{
    public class PublicDocumentRequest : AbstractJson
    {
        public String key { get; set; }
        public long size { get; set; }
        public long expiredTime { get; set; }

        /// <summary>
        /// This is the only constructor, so every instance is built with all three values.
        /// </summary>
        public PublicDocumentRequest(String key, long size, long expiredTime) {
            this.key         = key;
            this.size        = size;
            this.expiredTime = expiredTime;
        }
    }
}
