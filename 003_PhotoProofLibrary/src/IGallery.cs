/*
 * Platform gallery access. The listing methods return plain tasks, so their results arrive through
 * the two events and not as task values.
 */
using System;
using System.Threading.Tasks;
using XamarinAlrelioCore.representations;

namespace PhotoProofLibrary
{
    public interface IGallery
    {
        event EventHandler<FoundLastPictureEventArgs> FoundLastPicture;
        event EventHandler<ListedPicturesEventArgs> ListedPictures;

        Task GetAllPicturePaths(TypeOfPicture typeOfPicture);

        Task GetLastPicturePath();

        [Obsolete]
        string RefreshFilePathAccessRequest(string filePath);
    }
}
