/*
 * Performs the Android side of the photo proof pipeline: writing EXIF metadata, protecting and
 * signing the file, requesting a timestamp, filing the photo in app storage and the public
 * gallery, verifying a received file, and judging whether a location fix is mocked. Each
 * ISpecificProcessing step takes the shared ProcessingFile, records its outcome in Status and
 * returns the same object, so the caller chains the steps and reads Status between them.
 * AlreLioFile sets Idx, which TimestampFile and GetTimestamp send to the server.
 * SpecificAddToLibrary then uses Category, Location and Status to name the stored file.
 */
using System;
using Android.Media;
using System.Globalization;
using PhotoProofLibrary;
using Android.App;
using Android.Content;
using System.IO;
using Android.OS;
using Android.Runtime;
using System.Threading.Tasks;
using XamarinAlrelioCore.representations;
using PhotoProof.Configs;
using System.Timers;
using XamarinAlrelioCore.signature;
using PhotoProof.Helpers;
using XamarinAlrelioCore.signer;
using System.Collections.Generic;
using Android.Database;
using Android.Locations;

namespace PhotoProof.Android.Source
{
    public class SpecificProcessing : Java.Lang.Object, ISpecificProcessing, ISpecificLocation, ILocationListener
    {

        /// <summary>
        /// Tags that SpecificAddToLibrary puts into stored file names according to the photo's
        /// Category; any category not matched there gets the MISC tag.
        /// </summary>
        private static string CARFILENAMEPART = "CAR";
        private static string AUDITFILENAMEPART = "AUDIT";
        private static string HOMEFILENAMEPART = "HOME";
        private static string MISCFILENAMEPART = "MISC";
        private static string LOGISTICSFILENAMEPART = "LOGISTICS";

        ProcessingFile ISpecificProcessing.ProcessPicture(ProcessingFile processingFile)
        {
            // Patrimonia:
            // Does nothing
            return processingFile;
        }


        /// <summary>
        /// Writes the signing address and description into EXIF. Any exception sets CANNOTADDMETADATA
        /// instead of throwing.
        /// </summary>
        ProcessingFile ISpecificProcessing.AddMetadataToFile(ProcessingFile processingFile)
        {
            try
            {
                // A fresh user object with a fixed profile index is built only to feed Metadata;
                // it is not the session user.
                var user = new LoggedUser();
                user.ProfileIdx = Consts.PATRIMOINE_IDX;

                // The signing address is derived from the stored passphrase, the same one
                // AlreLioFile later signs with, and reaches the EXIF data through Metadata.
                BitcoinSignature btc = new BitcoinSignature(Settings.BitcoinSignaturePassPhrase);
                var address = btc.address;

                var meta = new Metadata(processingFile, user, address, Consts.PROFESSIONAL);

                // ExifInterface keeps changes in memory until SaveAttributes rewrites the file, so
                // an exception before that point leaves the photo's EXIF data untouched.
                var exif = new ExifInterface(processingFile.FilePath);

                exif.SetAttribute(ExifInterface.TagCopyright, meta.KXMeta);

                System.Console.WriteLine("Location: " + processingFile.Location?.Status);

                // GPS tags are written only for a location whose latitude and longitude are both
                // non-zero, so a fix exactly on the equator or the prime meridian is stored
                // without GPS tags.
                if (processingFile.Location != null && processingFile.Location.Latitude != 0 && processingFile.Location.Longitude != 0)
                {
                    System.Console.WriteLine("GPS Coordinates: \nLat: " + processingFile.Location.Latitude + "\nLong: " + processingFile.Location.Longitude);
                    System.Console.WriteLine("Converted Coordinates: \nLat: " + GPS.convert(processingFile.Location.Latitude) + "\nLong: " + GPS.convert(processingFile.Location.Longitude));
                    // The value carries no sign, because convert takes the absolute value and the
                    // Ref tag supplies the hemisphere. For example, -33.5 becomes 33/1,30/1,0/1000
                    // with S.
                    exif.SetAttribute(ExifInterface.TagGpsLatitude, GPS.convert(processingFile.Location.Latitude));
                    exif.SetAttribute(ExifInterface.TagGpsLatitudeRef, GPS.latitudeRef(processingFile.Location.Latitude));
                    exif.SetAttribute(ExifInterface.TagGpsLongitude, GPS.convert(processingFile.Location.Longitude));
                    exif.SetAttribute(ExifInterface.TagGpsLongitudeRef, GPS.longitudeRef(processingFile.Location.Longitude));
                    // Altitude is truncated to a whole number, so -12.7 gives -12. The Ref tag is
                    // 1 when the altitude is below zero and 0 otherwise.
                    exif.SetAttribute(ExifInterface.TagGpsAltitude, ((int)processingFile.Location.Altitude) + "");
                    exif.SetAttribute(ExifInterface.TagGpsAltitudeRef, processingFile.Location.Altitude < 0 ? "1" : "0");
                    // Hour, minute and second of the fix's timestamp are each written as a
                    // rational over 1, for example 14/1,5/1,9/1, exactly as the Timestamp value
                    // holds them.
                    exif.SetAttribute("GPSTimeStamp", processingFile.Location.Timestamp.Hour + "/1," + processingFile.Location.Timestamp.Minute + "/1," + processingFile.Location.Timestamp.Second + "/1");
                }
                exif.SetAttribute(ExifInterface.TagSoftware, meta.KXProgramName);
                exif.SetAttribute(ExifInterface.TagUserComment, meta.KXDescription);

                exif.SaveAttributes();

                // ADDEDMETADATA is set only after SaveAttributes succeeds.
                processingFile.Status = ProcessingFile.StatusCode.ADDEDMETADATA;
            }
            catch (System.Exception e)
            {
                // Any failure, including opening the EXIF data or deriving the address, is
                // reported only through this status, and the exception itself is dropped.
                processingFile.Status = ProcessingFile.StatusCode.CANNOTADDMETADATA;
            }

            return processingFile;

        }

        /// <summary>
        /// Only PROTECTED counts as success; every other state and any exception give
        /// CANNOTKEEEX.
        /// </summary>
        async Task<ProcessingFile> ISpecificProcessing.AlreLioFile(ProcessingFile processingFile)
        {

            try
            {
                // KxFile gives the core library file streams on the photo's path.
                var file = new inherite.KxFile(processingFile.FilePath);

                if ((await file.AlrelioWithSignature(Settings.BitcoinSignaturePassPhrase)).Equals(KFileEx.KSTATE.PROTECTED))
                {
                    // Idx and BtcId are copied from the metadata the protection step just
                    // produced; Idx is the key later timestamp requests use.
                    processingFile.Idx = file.metadata.mainIdx;
                    processingFile.BtcId = file.metadata.btcId;
                    processingFile.Status = ProcessingFile.StatusCode.KEEEXED;
                }
                else
                {
                    processingFile.Status = ProcessingFile.StatusCode.CANNOTKEEEX;
                }
            }catch(System.Exception e)
            {
                processingFile.Status = ProcessingFile.StatusCode.CANNOTKEEEX;
            }

            return processingFile;
        }

        /// <summary>
        /// Without a logged-in user and auth token the step is skipped with status NONLOGINUSER, not marked
        /// as failed.
        /// </summary>
        async Task<ProcessingFile> ISpecificProcessing.TimestampFile(ProcessingFile processingFile)
        {

            // Patrimonia Timestamp

            var user = GarroVia.Services.UserSessionService.Instance.User;
            var rs = GarroVia.Services.RestService.Instance;
            if (user == null || user.AuthToken == null)
            {
                processingFile.Status = ProcessingFile.StatusCode.NONLOGINUSER;
                return processingFile;
            }

            GarroVia.Models.Http.SecuriserResponse secuResponse = null;

            try
            {

                // Needs the Idx set by the signing step, so this must run after AlreLioFile.
                secuResponse = await rs.Securiser(Settings.CurrentObjetId, processingFile.Idx);

            }
            catch (System.Exception e)
            {
                // A thrown request error returns at once with CANNOTTIMESTAMP and leaves Timestamp
                // as it was.
                processingFile.Status = ProcessingFile.StatusCode.CANNOTTIMESTAMP;
                return processingFile;
            }

            // Only the first entry of the response's Timestamps list is copied, and its fields map
            // one to one onto TimestampResponse.
            if (secuResponse != null)
            {
                processingFile.Status = ProcessingFile.StatusCode.TIMESTAMPED;
                processingFile.Timestamp = new TimestampResponse
                {
                    downloadUrl = secuResponse.Timestamps[0].DownloadUrl,
                    timestamp = secuResponse.Timestamps[0].TimestampEpoch,
                    topicIdx = secuResponse.Timestamps[0].TopicIdx,
                    transactionId = secuResponse.Timestamps[0].TransactionId,
                    tsaUrl = secuResponse.Timestamps[0].TSAUrl,
                    url = secuResponse.Timestamps[0].Url
                };
            }
            else
            {
                // A null response without an exception is treated the same as a failed request.
                processingFile.Status = ProcessingFile.StatusCode.CANNOTTIMESTAMP;
            }

            return processingFile;


        }

        ProcessingFile ISpecificProcessing.AddToLibrary(ProcessingFile processingFile)
        {
            try
            {
                processingFile = SpecificAddToLibrary(processingFile);
                (Xamarin.Forms.DependencyService.Get<IGallery>()).GetLastPicturePath();
            }
            catch (System.Exception e)
            {
                // Status changes here only on failure; on success it keeps the previous step's
                // value, such as TIMESTAMPED.
                processingFile.Status = ProcessingFile.StatusCode.CANNOTADDTOLIBRARY;
            }
            // Add the file to the device
            AddToStandardLibrary(processingFile);

            return processingFile;
        }

        private void AddToStandardLibrary(ProcessingFile file)
        {
            // try to add to common android picture folder
            try
            {
                // getPictureFolder ends with a slash, so plain concatenation forms the full target
                // path of the copy.
                string otherPath = getPictureFolder() + Path.GetFileName(file.FilePath);

                // File.Copy without overwrite throws when a file of that name already exists. The
                // catch below then also skips the media scan, so the existing copy is kept.
                File.Copy(file.FilePath, otherPath);

                // Scanning the copy makes it appear in the device gallery, while the original
                // stays in app storage.
                AndroidAddToLibrary(otherPath, Xamarin.Forms.Forms.Context);
            }
            catch (System.Exception e)
            {
                // ignore this step
            }
        
        }

        public string getPictureFolder()
        {
            // Creates the public DCIM subfolder on external storage on first use; the returned
            // path always ends in a slash.
            var file = global::Android.OS.Environment.GetExternalStoragePublicDirectory("DCIM/Patrimonia Exported/");
            var filesPath = file.AbsolutePath;

            if (!Directory.Exists(filesPath))
            {
                Directory.CreateDirectory(filesPath);
            }

            return filesPath + "/";

        }

        public bool AndroidAddToLibrary(string filepath, object mContext)
        {
            // ScanFile returns before the scan finishes and no callback is given, so the returned
            // true only means the request was issued. A non-Context argument becomes null through
            // the as cast.
            MediaScannerConnection.ScanFile(mContext as global::Android.Content.Context,
                                         new string[] { filepath },
                                         null, null); // file added to Gallery

            return true;
        }

        private ProcessingFile SpecificAddToLibrary(ProcessingFile procFile)
        {
            string filenamePart;
            // Category holds one of several identifier strings. Each known identifier maps to a
            // file name tag, and anything else, including null, falls to MISC.
            switch (procFile.Category)
            {
                case "recov-tycin-mozac-gyzam-mehok-nokyn-gyreb-depal-pabal-camul-lokyc-kizib-fimeh-teluz-zihup-mipol-lixyr":
                    filenamePart = AUDITFILENAMEPART;
                    break;
                case "ruroh-vihed-pokos-vuhek-digan-carak-gemuv-figib-zeryg-torep-sicoh-momus-bynuv-niduk-fynyt-sosag-lyxor":
                    filenamePart = CARFILENAMEPART;
                    break;
                case "retok-hiduk-hucif-masad-mycip-kusuz-gucim-gafop-monur-vedus-zikur-gogev-cynuc-havuv-vupuc-nevar-vuxor":
                    filenamePart = HOMEFILENAMEPART;
                    break;
                case "rivec-hufob-fezot-paceh-myvic-meryc-timen-ticok-syveh-purad-vusaf-lupib-pasob-kazuk-gemar-mehas-sexir":
                    filenamePart = LOGISTICSFILENAMEPART;
                    break;
                default:
                    filenamePart = MISCFILENAMEPART;
                    break;
            }

            // The place argument does not affect the folder, because that overload ignores its
            // type.
            var dir = GetPictureStorageFolderAbsolutePath(procFile.GetPlace());
            // Location must be non-null here; a null Location throws, and AddToLibrary turns that
            // into CANNOTADDTOLIBRARY.
            var islocationok = procFile.Location.Status == KXLocation.StatusCode.OK;
            // The second flag is true only for TIMESTAMPED; a file that stopped at KEEEXED or
            // failed timestamping passes false.
            var iskeeexok = procFile.Status == ProcessingFile.StatusCode.TIMESTAMPED;
            var filename = procFile.BuildFileName(filenamePart, islocationok, iskeeexok);
            var filePath = Path.Combine(dir, filename);

            // File.Move throws if the target name exists or the source is gone, which leaves
            // FilePath unchanged for the caller's fallback copy.
            File.Move(procFile.FilePath, filePath);

            // Later steps such as the gallery copy and the upload read FilePath, so it must point
            // at the new location.
            procFile.FilePath = filePath;

            return procFile;
        }

        void ISpecificProcessing.UploadToOrangeCloud(ProcessingFile file)
        {
            var user = Settings.LoggedUser;

            // Only one user type with the auto-share setting enabled queues an upload, and the
            // other named type triggers an information refresh instead. No user, or any other
            // type, does nothing.
            if (user != null && user.Type == LoggedUser.UserType.Orange && Settings.OrangeCloudAutoShare)
            {
                FileProcessingService processingService = FileProcessingService.Instance;
                // The read stream is opened here and handed to the upload service; this method
                // does not close it.
                UploadingFile uploadingFile = new UploadingFile
                {
                    FileName = Path.GetFileName(file.FilePath),
                    FilePath = file.FilePath,
                    FileStream = new FileStream(file.FilePath, FileMode.Open, FileAccess.Read),
                };

                processingService.AddFileToUpload(uploadingFile);
            }
            else if ( user != null && user.Type == LoggedUser.UserType.Alrelio )
            {
                PhotoProofLibrary.Service.RefreshInformationService.Instance.Refresh();
            }
        }

        public string GetPictureStorageFolderAbsolutePath()
        {
            var user = Settings.LoggedUser;
            // Without a session user or profile index, photos go straight into the app's private
            // files folder. Otherwise they go into a per-profile subfolder created on first use;
            // for example, profile p1 gives FilesDir/p1.
            if (user == null || String.IsNullOrEmpty(user.ProfileIdx))
            {
                return Xamarin.Forms.Forms.Context.FilesDir.AbsolutePath;
            }
            else
            {
                var rootDir = Xamarin.Forms.Forms.Context.FilesDir.AbsolutePath;
                var path = Path.Combine(rootDir, user.ProfileIdx);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        public string GetPictureStorageFolderAbsolutePath(TypeOfPicture type)
        {
            // we don't save picture in different folder
            return GetPictureStorageFolderAbsolutePath();
        }


        /// <summary>
        /// This methode check if the device is in Mock Location mode
        /// </summary>
        /// <param name="location"></param>
        /// <returns></returns>
        KXLocation.StatusCode ISpecificLocation.IsMockLocation(KXLocation location)
        {
            // Starts as OK and is downgraded to MOCK only by the checks below.
            KXLocation.StatusCode locationStatus = KXLocation.StatusCode.OK;

            // A missing location is UNAVAILABLE before any system service is touched.
            if (location == null)
            {
                return KXLocation.StatusCode.UNAVAILABLE;
            }

            LocationManager lcm = (LocationManager)Xamarin.Forms.Forms.Context.GetSystemService(Context.LocationService);

            // Without fine location permission the GPS provider cannot be read, so DISABLED is
            // returned instead of a verdict.
            if (global::Android.Support.V4.Content.ContextCompat.CheckSelfPermission(Xamarin.Forms.Forms.Context, global::Android.Manifest.Permission.AccessFineLocation) != global::Android.Content.PM.Permission.Granted)
            {
                return KXLocation.StatusCode.DISABLED;
            }

            try
            {
                // Requests a single GPS update with this object as listener. Its callbacks are
                // empty, so only the last known fixes read next matter, and failures such as a
                // missing provider are only logged.
                lcm.RequestSingleUpdate("gps", (ILocationListener)this, global::Android.OS.Looper.MainLooper);
            }
            catch (Exception exp)
            {

                System.Console.WriteLine("EXCEPTION: " + exp.Message + "\n" + exp.StackTrace);
            }

            // The mock provider flag is read from the system's newest stored fix, not from the
            // location passed in.
            global::Android.Locations.Location lastLoc = getLastBestLocation(lcm);

            // From SDK 15 the fix itself reports whether it came from a mock provider. On older
            // versions the global mock_location setting is read instead, and any value other than
            // "0" means mock.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 15)
            {
                if (lastLoc != null && lastLoc.IsFromMockProvider)
                {
                    locationStatus = KXLocation.StatusCode.MOCK;
                }
            }
            else
            {
                if (!global::Android.Provider.Settings.Secure.GetString(Xamarin.Forms.Forms.Context.ContentResolver, "mock_location").Equals("0"))
                {
                    locationStatus = KXLocation.StatusCode.MOCK;
                }
            }


            // Patch particulier pour l'application APK PhotoProof Android
            if (Math.Abs(location.Latitude - Settings.LatitudeMock) < 0.01 && Math.Abs(location.Longitude - Settings.LongitudeMock) < 0.01)
            {
                locationStatus = KXLocation.StatusCode.MOCK;
            }

            // Each mock verdict stores this position as the new reference, so later fixes near it
            // are flagged even when the system no longer reports mock. The float cast keeps only
            // about seven significant digits.
            if (locationStatus.Equals(KXLocation.StatusCode.MOCK))
            {
                Settings.LatitudeMock = (float)location.Latitude;
                Settings.LongitudeMock = (float)location.Longitude;
            }

            return locationStatus;
        }

        public ProcessingFile GetLocationFromFile(ProcessingFile processingFile)
        {
            // Returns the file unchanged; no location is read from it.
            return processingFile;
        }

        private global::Android.Locations.Location getLastBestLocation(LocationManager locationManager)
        {
            if (locationManager == null)
            {
                return null;
            }

            // The cached fixes of both providers are compared by Time, and a missing fix counts as
            // time 0.
            global::Android.Locations.Location locationGPS = locationManager.GetLastKnownLocation(LocationManager.GpsProvider);
            global::Android.Locations.Location locationNet = locationManager.GetLastKnownLocation(LocationManager.NetworkProvider);

            long GPSLocationTime = 0;
            if (null != locationGPS) { GPSLocationTime = locationGPS.Time; }

            long NetLocationTime = 0;

            if (null != locationNet)
            {
                NetLocationTime = locationNet.Time;
            }

            // GPS wins only when it is strictly newer; ties and a missing GPS fix return the
            // network fix, which may itself be null. For example, GPS at 1000 against network at
            // 900 returns GPS, and both missing returns null.
            if (0 < GPSLocationTime - NetLocationTime)
            {
                return locationGPS;
            }
            else
            {
                return locationNet;
            }
        }

        /// <summary>
        /// Required by ILocationListener for RequestSingleUpdate; delivered updates are ignored.
        /// </summary>
        public void OnLocationChanged(global::Android.Locations.Location location) { }

        public void OnProviderDisabled(string provider) { }

        public void OnProviderEnabled(string provider) { }

        public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras) { }


        #region VerifyMethods

        async Task<ProcessingFile> ISpecificProcessing.VerifyFile(ProcessingFile processingFile)
        {
            // Verification reads the embedded proof from the file at FilePath.
            var file = new inherite.KxFile(processingFile.FilePath);

            switch(await file.Verify())
            {
                case KFileEx.KSTATE.VALID:
                    processingFile.Status = ProcessingFile.StatusCode.INVALIDSIGNATURE;
                    break;
                case KFileEx.KSTATE.INVALID_SIGNATURE:
                    processingFile.Status = ProcessingFile.StatusCode.INVALIDSIGNATURE;
                    break;
                case KFileEx.KSTATE.MODIFIED:
                    processingFile.Status = ProcessingFile.StatusCode.MODIFIED;
                    break;
                // Only PROTECTED fills in the proof fields and rebuilds category and location from
                // the metadata. The other listed states change only Status, and states not listed
                // leave Status as it was.
                case KFileEx.KSTATE.PROTECTED:
                    processingFile.Status = ProcessingFile.StatusCode.KEEEXED;
                    processingFile.Idx = file.metadata.mainIdx;
                    processingFile.BtcId = file.metadata.btcId;
                    processingFile.Location.Status = KXLocation.StatusCode.MOCK;
                    List<string> references = file.metadata.references.FindAll( obj => obj.Contains(Configs.Consts.MOCK_LOCATION_TAG_IDX));

                    if (String.IsNullOrEmpty(file.metadata.GetPhotoProofLocationLatitude()))
                    {
                        processingFile.Location.Status = KXLocation.StatusCode.UNINITIALIZED;
                    }                      

                    // The first metadata reference containing any of the five category identifiers
                    // becomes Category; precedence follows the order of the references, not the
                    // order of these checks.
                    references = file.metadata.references.FindAll(obj => {
                        return obj.Contains("recov-tycin-mozac-gyzam-mehok-nokyn-gyreb-depal-pabal-camul-lokyc-kizib-fimeh-teluz-zihup-mipol-lixyr") ||
                               obj.Contains("retok-hiduk-hucif-masad-mycip-kusuz-gucim-gafop-monur-vedus-zikur-gogev-cynuc-havuv-vupuc-nevar-vuxor") ||
                               obj.Contains("ruroh-vihed-pokos-vuhek-digan-carak-gemuv-figib-zeryg-torep-sicoh-momus-bynuv-niduk-fynyt-sosag-lyxor") ||
                               obj.Contains("rokoc-rifeb-vetad-hipuh-tyrom-zehuf-medem-zerim-tedyp-pyzom-halep-cimok-mekih-repom-giluc-gifih-cyxor") ||
                               obj.Contains("rivec-hufob-fezot-paceh-myvic-meryc-timen-ticok-syveh-purad-vusaf-lupib-pasob-kazuk-gemar-mehas-sexir");
                    });

                    if (references.Count > 0)
                    {
                        processingFile.Category = references[0];
                    }
                    else
                    {
                        // With no match, the fourth identifier above is used, which has no case in
                        // SpecificAddToLibrary and so would be named with the MISC tag.
                        processingFile.Category = "rokoc-rifeb-vetad-hipuh-tyrom-zehuf-medem-zerim-tedyp-pyzom-halep-cimok-mekih-repom-giluc-gifih-cyxor";
                    }



                    // The location rebuilt from the header replaces the whole Location object,
                    // including the status set above.
                    processingFile.Location = GetLocationFromKXMetadata(file.metadata);


                    break;
            }

            return processingFile;
        }


        /// <summary>
        /// Rebuilds a location from the embedded header. Coordinates are read only for MOCK and OK;
        /// any unknown status gives UNINITIALIZED.
        /// </summary>
        private KXLocation GetLocationFromKXMetadata(KMetadata metadata)
        {
            var headerLocation = metadata.GetPhotoProofLocationStatusCode();

            // An empty or whitespace status yields UNAVAILABLE rather than the UNINITIALIZED of
            // the default case.
            if (String.IsNullOrWhiteSpace(headerLocation))
            {
                return new KXLocation()
                {
                    Status = KXLocation.StatusCode.UNAVAILABLE
                };
            }

            // Matching is exact and case-sensitive, so "ok" falls to the default case.
            switch (headerLocation)
            {
                // MOCK and OK read the same seven numeric fields, and any missing or unparsable
                // field becomes 0.
                case "MOCK":
                    return new KXLocation()
                    {
                        Latitude = GetPropertyAsDouble(metadata.GetPhotoProofLocationLatitude()),
                        Longitude = GetPropertyAsDouble(metadata.GetPhotoProofLocationLongitude()),
                        Altitude = GetPropertyAsDouble(metadata.GetPhotoProofLocationAltitude()),
                        Accuracy = GetPropertyAsDouble(metadata.GetPhotoProofLocationAccuracy()),
                        AltitudeAccuracy = GetPropertyAsDouble(metadata.GetPhotoProofLocationAltitudeAccuracy()),
                        Heading = GetPropertyAsDouble(metadata.GetPhotoProofLocationHeading()),
                        Speed = GetPropertyAsDouble(metadata.GetPhotoProofLocationSpeed()),
                        Status = KXLocation.StatusCode.MOCK
                    };
                case "OK":
                    return new KXLocation()
                    {
                        Latitude = GetPropertyAsDouble(metadata.GetPhotoProofLocationLatitude()),
                        Longitude = GetPropertyAsDouble(metadata.GetPhotoProofLocationLongitude()),
                        Altitude = GetPropertyAsDouble(metadata.GetPhotoProofLocationAltitude()),
                        Accuracy = GetPropertyAsDouble(metadata.GetPhotoProofLocationAccuracy()),
                        AltitudeAccuracy = GetPropertyAsDouble(metadata.GetPhotoProofLocationAltitudeAccuracy()),
                        Heading = GetPropertyAsDouble(metadata.GetPhotoProofLocationHeading()),
                        Speed = GetPropertyAsDouble(metadata.GetPhotoProofLocationSpeed()),
                        Status = KXLocation.StatusCode.OK
                    };
                case "DISABLED":
                    return new KXLocation()
                    {
                        Status = KXLocation.StatusCode.DISABLED
                    };
                case "UNAVAILABLE":
                    return new KXLocation()
                    {
                        Status = KXLocation.StatusCode.UNAVAILABLE
                    };
                default:
                    return new KXLocation()
                    {
                        Status = KXLocation.StatusCode.UNINITIALIZED
                    };
            }

        }

        private double GetPropertyAsDouble(string property)
        {
            try
            {
                // Invariant culture makes "43.5" parse the same under any device locale. A null
                // string converts to 0 without an exception, and text such as "abc" is caught and
                // also gives 0, so a failed read cannot be told apart from a stored zero.
                double result = Convert.ToDouble(property, NumberFormatInfo.InvariantInfo);
                return result;
            }
            catch (System.Exception e)
            {
                Console.WriteLine("Can't convert " + property);
                return 0;
            }
        }
        #endregion

        #region TIMESTAMP CRAP
        /// <summary>
        /// No response gives CANNOTTIMESTAMP; a response without url means the proof is still
        /// pending (TIMESTAMPINPROGRESS).
        /// </summary>
        async Task<ProcessingFile> ISpecificProcessing.GetTimestamp(ProcessingFile processingFile)
        {
            var rs = XamarinAlrelioCore.services.RestApi.GetInstance();

            TimestampResponse resp;


            // Patrimonia         
            var timestamp = await GarroVia.Services.RestService.Instance.GetTimestamp(processingFile.Idx);
            // A null reply from the service leaves resp null through the null-conditional call.
            resp = timestamp?.ToTimeStampResponse();

            // Assigned before the status checks, so a failed lookup also clears any Timestamp set
            // by an earlier step.
            processingFile.Timestamp = resp;



            if (resp == null)
            {
                processingFile.Status = ProcessingFile.StatusCode.CANNOTTIMESTAMP;
            }
            else if (resp.url == null)
            {
                processingFile.Status = ProcessingFile.StatusCode.TIMESTAMPINPROGRESS;
            }
            else
            {
                processingFile.Status = ProcessingFile.StatusCode.TIMESTAMPED;
            }

            
            return processingFile;
        }

        #endregion



        void ISpecificProcessing.MoveFile(string inputFile, string outputFile)
        {
            // Unlike FileSystemTools.Move, errors are not caught here and reach the caller.
            File.Move(inputFile, outputFile);
        }

        public void PhotoProofProAutoSend(ProcessingFile file)
        {
        }
    }
}
