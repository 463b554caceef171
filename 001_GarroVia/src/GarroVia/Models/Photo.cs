using System.IO;
using Realms;
using Newtonsoft.Json;
using PhotoProofLibrary;
using Xamarin.Forms;

namespace GarroVia.Models
{
    /// <summary>
    /// A photo of an objet. FilePath holds the file name only; the file lives in the picture
    /// folder of the platform's ISpecificProcessing.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Photo : RealmObject
    {
        /// <summary>
        /// Server id, set once the photo is uploaded.
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public int? Id { get; set; }

        [JsonProperty(PropertyName = "idx")]
        public string Idx { get; set; }

        public string FilePath { get; set; }

        /// <summary>
        /// PositionStatus value, or "DOC" for a document.
        /// </summary>
        public string Position { get; set; }

        public string TransportStatus { get; set; }

        /// <summary>
        /// Id of the room (Category) the photo belongs to.
        /// </summary>
        public int? Category { get; set; }

        public Location Location { get; set; }

        public Timestamp Timestamp { get; set; }

        public bool IsMigrated { get; set; }

        [Ignored]
        public string ImageSourceFilePath
        {
            get
            {
                return Path.Combine(DependencyService.Get<ISpecificProcessing>().GetPictureStorageFolderAbsolutePath(), FilePath);
            }
        }
    }
}
