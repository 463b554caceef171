/*
 * Pairs a fileId with its fileName and holds nothing else.
 */
namespace XamarinAlrelioCore.representations
{
    public class OrangeUploadedFileObject
    {
        public string fileId { get; set; }
        public string fileName { get; set; }
    }
}
