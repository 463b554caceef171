/*
 * Checks an existing picture file in the background and reports three stages through events:
 * verification, then location, then timestamp. The constructor gets the platform-specific
 * processing and location services from the Xamarin.Forms DependencyService. Run starts the
 * pipeline on a thread pool task and returns at once. Each stage replaces the shared
 * ProcessingFile with what its service returns, and the stage's event fires even when the service
 * throws. Only a file whose status is KEEEXED after verification goes on to the location and
 * timestamp stages.
 */
using PhotoProofLibrary.Args;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PhotoProofLibrary
{
    public class FileInformationWorker
    {
        private string FilePath;
        private ISpecificProcessing SpecificProcessing;
        private ISpecificLocation SpecificLocation;

        /// <summary>
        /// All three events are raised from the background task, not from the thread that called
        /// Run.
        /// </summary>
        public event EventHandler<ProcessedFileEventArgs> Verified;

        public event EventHandler<ProcessedFileEventArgs> GotLocation;

        public event EventHandler<ProcessedFileEventArgs> GotTimestamp;

        public FileInformationWorker(string filePath)
        {
            FilePath = filePath;
            SpecificLocation = DependencyService.Get<ISpecificLocation>();
            SpecificProcessing = DependencyService.Get<ISpecificProcessing>();
        }

        public void Run()
        {
            Task.Run(() => { MainProcess(); });
        }

        /// <summary>
        /// Run fires it and forgets the task, so an exception (from a listener) stays in that task;
        /// callers learn the outcome only through the three events.
        /// </summary>
        private async Task MainProcess()
        {
            // Location starts as UNINITIALIZED and timestamp as null until later stages fill them
            // in.
            ProcessingFile processingFile = new ProcessingFile(FilePath);

            processingFile.Location = new KXLocation();
            processingFile.Location.Status = KXLocation.StatusCode.UNINITIALIZED;
            processingFile.Timestamp = null;

            try
            {
                // If verification throws, the assignment is skipped and Verified receives the
                // initial file unchanged.
                processingFile = await SpecificProcessing.VerifyFile(processingFile);
            }
            catch (Exception)
            {
            }
            finally
            {
                OnVerified(processingFile);
            }

            // Any other status ends the run here, so GotLocation and GotTimestamp never fire for
            // that file.
            if (processingFile.Status != ProcessingFile.StatusCode.KEEEXED)
            {
                return;
            }

            try
            {
                processingFile = SpecificLocation.GetLocationFromFile(processingFile);
            }
            catch (Exception)
            {

            }
            finally
            {
                OnGotLocation(processingFile);
            }

            try
            {
                processingFile = await SpecificProcessing.GetTimestamp(processingFile);
            }
            catch (Exception)
            {
                // A failed timestamp request is recorded as NOCONNECTION, and GotTimestamp
                // listeners see that status.
                processingFile.Status = ProcessingFile.StatusCode.NOCONNECTION;
            }
            finally
            {
                OnGotTimestamp(processingFile);
            }
        }

        private void OnVerified(ProcessingFile processingFile)
        {
            ProcessedFileEventArgs args = new ProcessedFileEventArgs() { File = processingFile };
            Verified?.Invoke(this, args);
        }

        private void OnGotLocation(ProcessingFile processingFile)
        {
            ProcessedFileEventArgs args = new ProcessedFileEventArgs() { File = processingFile };
            GotLocation?.Invoke(this, args);
        }

        private void OnGotTimestamp(ProcessingFile processingFile)
        {
            ProcessedFileEventArgs args = new ProcessedFileEventArgs() { File = processingFile };
            GotTimestamp?.Invoke(this, args);
        }
    }
}
