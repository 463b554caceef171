/*
 * File entry with id, name, a long size, creation and update times, a type string, and download,
 * preview and thumbnail URLs.
 */
using System;

namespace XamarinAlrelioCore.representations
{
    public class OrangeFileObject
    {
        public string id { get; set; }
        public string name { get; set; }
        public long size { get; set; }
        public DateTime creationDate { get; set; }
        public DateTime lastUpdateDate { get; set; }
        public string type { get; set; }
        public string downloadUrl { get; set; }
        public string previewUrl { get; set; }
        public string thumbUrl { get; set; }
    }
}
