/*
 * Platform-specific picture pipeline that FileInformationWorker gets through DependencyService,
 * and that class calls only VerifyFile and GetTimestamp. Most steps take a ProcessingFile and
 * return one, so callers can chain them by replacing their reference with each result.
 */
using System.Threading.Tasks;

namespace PhotoProofLibrary
{
    public interface ISpecificProcessing
    {
        ProcessingFile ProcessPicture(ProcessingFile processingFile);

        ProcessingFile AddMetadataToFile(ProcessingFile processingFile);

        Task<ProcessingFile> AlreLioFile(ProcessingFile processingFile);

        Task<ProcessingFile> TimestampFile(ProcessingFile processingFile);

        ProcessingFile AddToLibrary(ProcessingFile file);

        void PhotoProofProAutoSend(ProcessingFile file);

        void UploadToOrangeCloud(ProcessingFile file);

        Task<ProcessingFile> VerifyFile(ProcessingFile processingFile);

        Task<ProcessingFile> GetTimestamp(ProcessingFile processingFile);

        string GetPictureStorageFolderAbsolutePath();

        string GetPictureStorageFolderAbsolutePath(TypeOfPicture typeOfPicture);

        void MoveFile(string inputFile, string outputFile);
    }
}
