using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using PhotoProofLibrary.Service;
using PhotoProofLibrary.Args;
using Xamarin.Forms;
using XamarinAlrelioCore.services;

namespace PhotoProofLibrary {
    public class FileProcessingService {
        //--- CONSTANTS ------------------------------------------------------
        static int QUEUE_CAPACITY = 10;

        //--- ATTRIBUTES -----------------------------------------------------
        Queue<ProcessingFile> queue;
        Queue<UploadingFile> uploadQueue;
        bool processing;
        bool uploading;
        ISpecificProcessing SpecificProcessing;

        //--- CLASS ATTRIBUTES -----------------------------------------------
        private static FileProcessingService instance;

        //--- EVENTS ---------------------------------------------------------
        //called when the count of queue files change
        public event EventHandler<CountChangedEventArgs> CountChanged;

        //called when a file has been processed
        public event EventHandler<ProcessedFileEventArgs> FileProcessed;

        //called when an upload failed
        public event EventHandler<EventArgs> UploadFailed;

        //called when a timestamp failed
        public event EventHandler<EventArgs> TimestampFailed;

        //--- GETTERS/SETTERS ------------------------------------------------
        public static FileProcessingService Instance {
            // Created on first access and shared by all callers.
            get {
                if (instance == null) {
                    instance = new FileProcessingService();
                }
                return instance;
            }
        }

        public static int CountProcessingFiles {
            get {
                if ((Instance == null) || (Instance.queue == null)) {
                    return 0;
                }
                return Instance.queue.Count;
            }
        }

        //--- CONSTRUCTORS ---------------------------------------------------
        private FileProcessingService () {
            // 10 is only the starting capacity. Queue<T> grows as needed, so there is no limit.
            queue = new Queue<ProcessingFile>(QUEUE_CAPACITY);
            processing = false;
            uploadQueue = new Queue<UploadingFile>(QUEUE_CAPACITY);
            uploading = false;
            SpecificProcessing =DependencyService.Get<ISpecificProcessing>();
        }

        //--- METHODS --------------------------------------------------------
        //--- public ---------------------------------------------------------
        private void OnCountChanged(int count) {
            //event arguments
            CountChangedEventArgs ev = new CountChangedEventArgs();
            ev.Count = count;

            //launching event
            if (CountChanged != null)
                CountChanged(this, ev);
        }

        public void OnFileProcessed(ProcessingFile file) {
            //event arguments
            ProcessedFileEventArgs ev = new ProcessedFileEventArgs();
            ev.File = file;

            //launching event
            if (FileProcessed != null)
                FileProcessed(this, ev);
        }

        private void OnUploadFailed() {
            //event arguments
            EventArgs ev = new EventArgs();

            //launching event
            if (UploadFailed != null)
                UploadFailed(this, ev);
        }

        private void OnTimestampFailed()
        {
            //event arguments
            EventArgs ev = new EventArgs();

            //launching event
            if (TimestampFailed != null)
                TimestampFailed(this, ev);
        }

        //unqueue the queue, waiting it has finished
        private async Task HandleQueue() {
            //we're already occuped
            if (processing == true) return;

            //running on the queue
            processing = true;
            // Files enqueued while an await is pending are picked up by this same loop, because
            // further calls return at the processing check.
            while (queue.Count > 0) {
                // The file stays in the queue while it is handled and is dequeued only afterwards,
                // so CountProcessingFiles still counts it and listeners see the count drop only
                // once it is done.
                ProcessingFile handlingFile = queue.Peek();
                try {
                    //firing event "FileProcessed"
                    this.OnFileProcessed(await HandleFile(handlingFile));
                } catch (Exception) {
                    // A failure in the filing, sending or a listener still lets the queue go on.
                }

                //dequeuing
                queue.Dequeue();

                //firing event "CountChanged"
                this.OnCountChanged(queue.Count);
            }

            // Cleared only once the queue is empty, so the next AddFileToProcess starts a new
            // loop.
            processing = false;
        }

        /// <summary>
        /// Errors never escape. Whatever the status, the file is added to the library, auto-sent
        /// and uploaded, and returned.
        /// </summary>
        private async Task<ProcessingFile> HandleFile(ProcessingFile file) {
            //processing the file
            try {
                //process the file
                file = SpecificProcessing.ProcessPicture(file);

                //adding metadata
                file = SpecificProcessing.AddMetadataToFile(file);

                //could not add metadata
                if (file.Status.Equals(ProcessingFile.StatusCode.CANNOTADDMETADATA))
                    throw new InvalidOperationException("Cannot add metadata into the file");

                //keeexing the file
                file = await SpecificProcessing.AlreLioFile(file);

                //could not alrelio
                if (file.Status.Equals(ProcessingFile.StatusCode.CANNOTKEEEX))
                    throw new InvalidOperationException("Cannot alrelio the file");

                //timestamping the file
                file = await SpecificProcessing.TimestampFile(file);

                //could not timestamp. We push the not timestamped file to the library, and we notify the failure
                if (file.Status == ProcessingFile.StatusCode.CANNOTTIMESTAMP)
                    OnTimestampFailed();
            }
            catch (WebException) {
                // A WebException from any step, not only timestamping, is reported as a timestamp
                // failure.
                OnTimestampFailed();
            }
            catch (Exception) {
            }
            finally {
                //add to libray
                file = SpecificProcessing.AddToLibrary(file);
            }

            //send to backoffice or localcopy
            SpecificProcessing.PhotoProofProAutoSend(file);

            //send to orange cloud
            SpecificProcessing.UploadToOrangeCloud(file);

            // Status may hold a failure code, and after a swallowed exception the file is as the
            // last successful step left it.
            return file;
        }

        private async Task HandleUploadQueue(){
            //we're already doing something
            if (uploading == true)
                return;
            uploading = true;

            //Running on the queue
            while (uploadQueue.Count > 0) {
                try{
                    // Peeked, not dequeued, so the file counts as queued until its upload and the
                    // refresh are finished.
                    UploadingFile handlingFile = uploadQueue.Peek();

                    //uploading to the cloud started but something must have gone wrong -> show visual error
                    if (await HandleUploadFile(handlingFile) == null){
                        // A null result means the upload failed and the file was renamed with
                        // _NOCLOUD.
                        OnUploadFailed();
                    }
                }catch (Exception){
                    OnUploadFailed();
                }finally{
                    //refresh library
                    PhotoProofLibrary.Service.RefreshInformationService instance = PhotoProofLibrary.Service.RefreshInformationService.Instance;
                    // Runs after every file, whether the upload worked or not.
                    instance.Refresh();
                }
                //Unqueuing
                uploadQueue.Dequeue();
            }
            uploading = false;
        }

        private async Task<XamarinAlrelioCore.representations.OrangeUploadedFileObject> HandleUploadFile(UploadingFile file) {

            // The stream is disposed here, so an UploadingFile can be sent only once.
            XamarinAlrelioCore.representations.OrangeUploadedFileObject obj;
            try {
                obj = await OrangeService.GetInstance().UploadPhoto(file.FileName, file.FileStream);
            } finally {
                //Disposing stream, also when the upload throws
                file.FileStream.Dispose();
            }

            //Something failed -> prevent loss of data
            if (obj == null){
                //rename the file filename_NOCLOUD.ckx
                string filename = Path.GetFileNameWithoutExtension(file.FileName) + "_NOCLOUD" + Path.GetExtension(file.FileName);
                // Example: /photos/a.ckx becomes /photos/a_NOCLOUD.ckx, in the same folder.
                string newpath = Path.Combine(Path.GetDirectoryName(file.FilePath), filename);

                //Move the file to the correct folder, after the stream has been disposed
                SpecificProcessing.MoveFile(file.FilePath, newpath);

                //set the filename to the new filename (not really necessary...)
                file.FileName = filename;
                file.FilePath = newpath;
            }

            //Return object, note that obj might be null at that point (upload failed)
            return obj;
        }

        /// <summary>
        /// CountChanged fires before processing starts, with a count that includes this file.
        /// </summary>
        public void AddFileToProcess(ProcessingFile file) {
            //adding the file
            queue.Enqueue(file);
            //firing event
            this.OnCountChanged(queue.Count);

            //launching (if not doing nothing)
            HandleQueue();
        }

        /// <summary>
        /// Unlike AddFileToProcess, this raises no CountChanged.
        /// </summary>
        public void AddFileToUpload(UploadingFile file) {
            //Dumping the file in the dump
            uploadQueue.Enqueue(file);

            //launching (if not doing nothing)
            HandleUploadQueue();
        }
    }
}
