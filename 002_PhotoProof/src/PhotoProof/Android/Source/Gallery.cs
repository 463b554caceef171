using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PhotoProofLibrary;

namespace PhotoProof.Android.Source
{
    /// <summary>
    /// The app's pictures: the JPEG files of the picture storage folder, newest first. Results
    /// arrive through the events, raised off the calling thread.
    /// </summary>
    public class Gallery : IGallery
    {
        public event EventHandler<FoundLastPictureEventArgs> FoundLastPicture;
        public event EventHandler<ListedPicturesEventArgs> ListedPictures;

        public Task GetAllPicturePaths(TypeOfPicture typeOfPicture)
        {
            return Task.Run(() =>
            {
                var items = GetPictures(typeOfPicture)
                    .Select(file => new ImageItem(file.Name, file.FullName, file.CreationTime.ToString("g")))
                    .ToList();
                ListedPictures?.Invoke(this, new ListedPicturesEventArgs { Type = typeOfPicture, ImageItems = items });
            });
        }

        /// <summary>
        /// Raises FoundLastPicture only when the folder holds a picture.
        /// </summary>
        public Task GetLastPicturePath()
        {
            return Task.Run(() =>
            {
                var last = GetPictures(TypeOfPicture.Success).FirstOrDefault();
                if (last != null)
                {
                    FoundLastPicture?.Invoke(this, new FoundLastPictureEventArgs { FilePath = last.FullName });
                }
            });
        }

        /// <summary>
        /// Files in the app folder need no access grant on Android, so the path stays as it is.
        /// </summary>
        [Obsolete]
        public string RefreshFilePathAccessRequest(string filePath)
        {
            return filePath;
        }

        private static FileInfo[] GetPictures(TypeOfPicture typeOfPicture)
        {
            var folder = Xamarin.Forms.DependencyService.Get<ISpecificProcessing>().GetPictureStorageFolderAbsolutePath(typeOfPicture);
            return new DirectoryInfo(folder).GetFiles("*.jpg")
                .OrderByDescending(file => file.LastWriteTimeUtc)
                .ToArray();
        }
    }
}
