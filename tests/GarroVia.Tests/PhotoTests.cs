using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using AndroidLauncher;
using AndroidStandIn;
using GarroVia.Services;
using PhotoProofLibrary;
using XamarinAlrelioCore.signer;
using Xunit;
using Settings = PhotoProof.Helpers.Settings;

namespace GarroVia.Tests
{
    /// <summary>
    /// The photo jobs behind the login check: the app started through MainActivity (002's
    /// SpecificProcessing registered), the session set up as Login sets it (GPS listening
    /// included), the camera taking GARROVIA_CAMERA_IMAGE at GARROVIA_GPS, the server stand-in
    /// securing and storing the photos.
    /// </summary>
    [Collection("Server")]
    public class PhotoTests : IDisposable
    {
        /// <summary>
        /// Latitude, longitude and altitude in metres, in that order; the assertions below expect
        /// 43.2965 as latitude, 5.3698 as longitude and an above-sea-level altitude.
        /// </summary>
        private const string Gps = "43.2965,5.3698,12";
        private readonly ServerFixture server;

        public PhotoTests(ServerFixture server)
        {
            this.server = server;
        }

        public void Dispose()
        {
            // xUnit disposes each test's instance after the test, so AndroidTests' teardown runs
            // once per test here.
            new AndroidTests().Dispose();
        }

        /// <summary>
        /// Read through the ISpecificProcessing that the started app registered, so it is only
        /// meaningful after Start has run.
        /// </summary>
        private static string Folder => Xamarin.Forms.DependencyService.Get<ISpecificProcessing>().GetPictureStorageFolderAbsolutePath();

        /// <summary>Starts the app, sets up the session (unless signIn is false) and opens the main menu; advice popups already dismissed for good.</summary>
        private async Task Start(string credits, bool signIn = true)
        {
            // Nulling the private static _Instance fields makes the next Instance access build new
            // services, so no objet or Realm state from an earlier test carries over.
            foreach (var service in new[] { typeof(RealmService), typeof(ObjetSessionService) })
                service.GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Set before StartApp so that the started app sees this location.
            Environment.SetEnvironmentVariable("GARROVIA_GPS", Gps);
            AndroidTests.StartApp(true);
            // With these popups off, the taps below land on the pages themselves and not on an
            // advice popup.
            Settings.ShowPhotoFormsPopUp = Settings.ShowPhotoPopUp = Settings.ShowPhotoPopUpValorisation = Settings.ShowDocPopUp = false;
            // Clears the user from a previous test's session, so that the session below starts
            // with no user.
            typeof(UserSessionService).GetField("CurrentUser", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(UserSessionService.Instance, null);
            if (signIn)
                await Session.SignIn(server, credits);
            // As Login does once signed in.
            await LocationService.Instance.StartListening();
            // Without an OK fix, photos would be filed without the position that ShootUntilPopped
            // and the GPS assertions check.
            Until(() => LocationService.Instance.Location.Status == KXLocation.StatusCode.OK);
            if (signIn)
                MainThread.Post(() => PageNavigationService.Instance.NavigateToMainMenuAsRoot());
                Phone.Pump();
        }

        private static void Until(Func<bool> done)
        {
            // Polls at most 100 times, pumping the phone between checks; the final assertion fails
            // the test if the condition never became true.
            for (int i = 0; i < 100 && !done(); i++)
                Phone.Pump(0.2);
            Assert.True(done());
        }

        /// <summary>Creates an objet from a main menu tile and taps on its page (photos, documents, or nothing if null).</summary>
        private static void CreateAndOpen(string tile, string photos = "Prendre des photos")
        {
            Phone.Do("tap " + tile);
            Phone.Do("type NameEntry Objet " + tile);
            Phone.Do("tap Valider");
            Until(() => Phone.Screen().Contains("== ViewObjetPage"));
            // Null stops on ViewObjetPage, for tests that queue files themselves through Process.
            if (photos != null)
                Phone.Do("tap " + photos);
        }

        /// <summary>Taps the shutter once and waits for the photo to reach the objet.</summary>
        private static string Shoot()
        {
            // Keeps the list itself and its size before the tap, so the wait ends when exactly one
            // more photo has arrived.
            var photos = ObjetSessionService.Instance.CurrentObjet.PhotosList;
            var count = photos.Count;
            Phone.Do("tap TakePictureImage");
            Until(() => photos.Count == count + 1);
            // An extra pump lets the page react to the new photo, for example by popping, before
            // the screen is read.
            Phone.Pump();
            return Phone.Screen();
        }

        /// <summary>Shoots until the page pops, checking that each photo is filed with its position.</summary>
        private static string ShootUntilPopped(string page)
        {
            // The same list instance grows with each Shoot, so the checks below cover every photo
            // taken in this call.
            var photos = ObjetSessionService.Instance.CurrentObjet.PhotosList;
            string screen;
            do
                screen = Shoot();
            while (screen.Contains("== " + page) && photos.Count < 10);
            Assert.All(photos, p => Assert.True(File.Exists(p.ImageSourceFilePath)));
            Assert.All(photos, p => Assert.Equal(43.2965, p.Location.Latitude));
            return screen;
        }

        /// <summary>A JPEG taken by the camera, queued as CameraPreview queues it; waits for FileProcessed.</summary>
        private static async Task<ProcessingFile> Process(byte[] jpeg)
        {
            // A fresh GUID name in the temp folder, so parallel or repeated runs never share an
            // input file.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
            File.WriteAllBytes(path, jpeg);
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline
            // inside the FileProcessed event on the processing thread.
            var processed = new TaskCompletionSource<ProcessingFile>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<PhotoProofLibrary.Args.ProcessedFileEventArgs> handler = (s, e) => processed.TrySetResult(e.File);
            // Subscribed before the file is queued, so a fast FileProcessed cannot be missed.
            FileProcessingService.Instance.FileProcessed += handler;
            try
            {
                FileProcessingService.Instance.AddFileToProcess(new ProcessingFile(path, LocationService.Instance.Location));
                // Task.WhenAny returns the delay after 20000 ms if no file was processed by then,
                // and Assert.Same then fails the test.
                Assert.Same(processed.Task, await Task.WhenAny(processed.Task, Task.Delay(20000)));
                return processed.Task.Result;
            }
            finally
            {
                // Removed in finally so that a failed or timed-out wait does not leave a handler
                // on the shared service for later tests.
                FileProcessingService.Instance.FileProcessed -= handler;
            }
        }

        private static byte[] Camera() => AndroidStandIn.Device.CameraImage();

        private static async Task<(KFileEx.KSTATE state, KMetadata metadata)> Verify(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                // KFileEx checks the opened stream against its own path, and ToMetadata returns
                // what was read, so metadata comes from the same file that was verified.
                var file = new KFileEx(path);
                return (await file.Verify(stream), file.ToMetadata());
            }
        }

        [Fact]
        public async Task CaptureIsSignedSecuredAndFiledInThePictureFolder()
        {
            await Start("\"expertiser\": 1");
            CreateAndOpen("Expertiser un objet", null);

            // Queued straight to the service, as the camera page does, without going through the
            // UI.
            var file = await Process(Camera());

            Assert.Equal(ProcessingFile.StatusCode.TIMESTAMPED, file.Status);
            Assert.Equal(Folder, Path.GetDirectoryName(file.FilePath));
            // The name must be a UTC timestamp with dashes in place of colons, an underscore, the
            // first 11 characters of Idx, then _MISC.jpg.
            Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d-\d\d-\d\dZ_" + file.Idx.Substring(0, 11) + @"_MISC\.jpg$", Path.GetFileName(file.FilePath));
            var verified = await Verify(file.FilePath);
            Assert.Equal(KFileEx.KSTATE.PROTECTED, verified.state);
            Assert.Equal(file.Idx, verified.metadata.mainIdx);
            Assert.Equal("43.2965", verified.metadata.GetPhotoProofLocationLatitude());
            var bytes = File.ReadAllBytes(file.FilePath);
            // FF D8 opens a JPEG; FF E1 at offset 20 is the APP1 marker that carries Exif, after
            // one 18-byte segment.
            Assert.True(bytes[0] == 0xFF && bytes[1] == 0xD8 && bytes[20] == 0xFF && bytes[21] == 0xE1, "metadata in the JPEG's Exif segment");
            // GPSAltitudeRef (tag 5, one byte): 0 is above sea level, as the 12 m of GARROVIA_GPS.
            int altitudeRef = bytes.AsSpan().IndexOf(new byte[] { 0, 5, 0, 1, 0, 0, 0, 1 });
            // The pattern is tag 5, type 1, count 1 in big-endian TIFF order, so the one-byte
            // value sits right after its 8 bytes.
            Assert.Equal(0, bytes[altitudeRef + 8]);
            using (var client = new HttpClient())
                Assert.Contains("\"topicIdx\":\"" + file.Idx + "\"", await client.GetStringAsync(server.Url + "/proofs/" + file.Idx));
            Assert.Equal(file.Idx, file.Timestamp.topicIdx);
        }

        [Fact]
        public async Task TakePicturePageFillsTheSixFacesThenPops()
        {
            await Start("\"expertiser\": 1");
            CreateAndOpen("Expertiser un objet");
            // Tapping the right face opens TakePicturePage, and the shots then go around the cube
            // starting from that face.
            Assert.Contains("== TakePicturePage", Phone.Do("tap CubeRight"));

            Assert.Contains("== ViewObjetPage", ShootUntilPopped("TakePicturePage"));
            // The order in which the page files the six faces, beginning with the tapped one.
            Assert.Equal(new[] { "RIGHT", "FRONT", "BACK", "LEFT", "TOP", "BOTTOM" }, ObjetSessionService.Instance.CurrentObjet.PhotosList.Select(p => p.Position));
            Assert.All(ObjetSessionService.Instance.CurrentObjet.PhotosList, p => Assert.Equal(p.Idx, p.Timestamp.TopicIdx));
        }

        [Fact]
        public async Task TakeRoomPicturePageFillsTheFourSidesOfTheRoomThenPops()
        {
            await Start("\"valoriser\": 1");
            CreateAndOpen("Valoriser un lieu");
            // Index 1 is the objet's second room; its Name is also the label tapped on the page.
            var room = ObjetSessionService.Instance.CurrentObjet.Categories[1];
            Assert.Contains("== TakeRoomPicturePage", Phone.Do("tap " + room.Name));

            Assert.Contains("== SelectRoomPage", ShootUntilPopped("TakeRoomPicturePage"));
            var photos = ObjetSessionService.Instance.CurrentObjet.PhotosList;
            Assert.Equal(new[] { "NORTH", "SOUTH", "EAST", "WEST" }, photos.Select(p => p.Position));
            // Each photo must be filed under the room that was opened, by the room's Id.
            Assert.All(photos, p => Assert.Equal(room.Id, p.Category));
        }

        [Fact]
        public async Task TakeTransportPicturePageFillsTheFiveStagesThenPops()
        {
            await Start("\"securiserTransport\": 1");
            CreateAndOpen("Sécuriser un transport");
            // For a transport objet, opening it leads straight to the transport page, with no
            // extra tap.
            Assert.Contains("== TakeTransportPicturePage", Phone.Screen());

            Assert.Contains("== ViewObjetPage", ShootUntilPopped("TakeTransportPicturePage"));
            // The five stages are filled in this order, one per shot.
            Assert.Equal(new[] { "BEFORE_PACKING", "AFTER_PACKING", "DURING_TRANSPORT", "BEFORE_UNPACKING", "AFTER_UNPACKING" },
                ObjetSessionService.Instance.CurrentObjet.PhotosList.Select(p => p.TransportStatus));
        }

        [Fact]
        public async Task TakeDocumentPageTakesOneDocumentThenPops()
        {
            await Start("\"expertiser\": 1");
            CreateAndOpen("Expertiser un objet", "Ajouter un document");
            Assert.Contains("== TakeDocumentPage", Phone.Screen());

            var screen = ShootUntilPopped("TakeDocumentPage");
            Assert.Contains("== ViewObjetPage", screen);
            // The screen counts documents out of a maximum of 3, so a second document must read
            // 2/3.
            Assert.Contains("Documents (1/3)", screen);
            Assert.Equal("DOC", Assert.Single(ObjetSessionService.Instance.CurrentObjet.PhotosList).Position);
            // The page released the camera as it went: the next one opens it again.
            Phone.Do("tap Ajouter un document");
            Assert.Contains("Documents (2/3)", ShootUntilPopped("TakeDocumentPage"));
        }

        [Fact]
        public async Task SendingTheObjetUploadsItsPhotos()
        {
            await Start("\"expertiser\": 1");
            CreateAndOpen("Expertiser un objet");
            for (int i = 0; i < 3; i++)
                Shoot();
            // Read after the loop and before leaving the page, since the current objet is the one
            // just shot.
            var photos = ObjetSessionService.Instance.CurrentObjet.PhotosList;
            Phone.Do("back");

            Assert.Contains("Envoyer cet objet en expertise", Phone.Do("tap Envoyer en expertise"));
            Phone.Do("tap Oui");
            // A positive Id on every photo is taken as the sign that the upload has finished.
            Until(() => photos.All(p => p.Id > 0));

            using (var client = new HttpClient())
                foreach (var photo in photos)
                {
                    var stored = System.Text.Json.Nodes.JsonNode.Parse(await client.GetStringAsync(server.Url + "/test/photos/" + photo.Id));
                    Assert.Equal(photo.Idx, (string)stored["idx"]);
                    Assert.Equal(photo.Position, (string)stored["position"]);
                    // The server must hold the exact bytes of the local file, sent as base64 in
                    // the content field.
                    Assert.Equal(File.ReadAllBytes(photo.ImageSourceFilePath), Convert.FromBase64String((string)stored["content"]));
                }
        }

        [Fact]
        public async Task PhotoDetailsShowIntegrityLocationTimestampAndShare()
        {
            await Start("\"expertiser\": 1");
            CreateAndOpen("Expertiser un objet");
            Shoot();
            var photos = ObjetSessionService.Instance.CurrentObjet.PhotosList;
            Phone.Do("back");
            // Each photo is shown on the objet page under its file path, which is the tap target
            // here.
            Phone.Do("tap " + photos[0].FilePath);
            Until(() => Phone.Screen().Contains("timestamp_green.png"));
            // The proof's page exists as soon as the TSA has sealed it, before anchoring.
            Assert.Contains("act=android.intent.action.VIEW dat=" + server.Url + "/proofs/" + photos[0].Idx + " }", Phone.Do("tap Voir l'horodatage"));
            Phone.Do("back");
            server.Post("/test/anchor", "{}").EnsureSuccessStatusCode();

            Phone.Do("tap " + photos[0].FilePath);
            Until(() => Phone.Screen().Contains("timestamp_green.png"));
            var screen = Phone.Do("tap Détails");
            Assert.Contains("integrity_green.png", screen);
            Assert.Contains("location_green.png", screen);
            Assert.Contains("== PopUpDetailsPage", screen);
            // The integrity label shows the first 17 characters of Idx and the map pin shows the
            // first 5.
            Assert.Contains("Photo intègre (" + photos[0].Idx.Substring(0, 17) + ")", screen);
            Assert.Contains("map SmallMap: pin \"" + photos[0].Idx.Substring(0, 5) + "\" 43.2965,5.3698", screen);
            Assert.Contains("label \"Photo horodatée / Date : ", screen);

            Phone.Do("tap CloseImage");
            screen = Phone.Do("tap Partager");
            Assert.Contains("intent Intent { act=android.intent.action.SEND typ=image/jpeg", screen);
            // Sharing goes through the app's content provider, not a raw file path.
            Assert.Contains("STREAM=content://fr.ralrimex.patrimonia.provider/files/", screen);
            Assert.Contains("dialog alert: \"Partage\"", screen);
        }

        [Fact]
        public async Task FileInformationWorkerVerifiesLocatesAndTimestampsOnlyIntactSignedFiles()
        {
            await Start("\"expertiser\": 1");
            CreateAndOpen("Expertiser un objet", null);
            // A signed, timestamped file from the real pipeline serves as the intact case.
            var signed = (await Process(Camera())).FilePath;
            var changed = Path.Combine(Folder, "changed.jpg");
            var bytes = File.ReadAllBytes(signed);
            // Flipping the low bit of the byte 40 from the end (index 960 of a 1000-byte file)
            // changes the content but keeps the length.
            bytes[bytes.Length - 40] ^= 1;
            File.WriteAllBytes(changed, bytes);
            var unsigned = Path.Combine(Folder, "unsigned.jpg");
            // Camera bytes that never went through the pipeline, so the file carries no signature.
            File.WriteAllBytes(unsigned, Camera());

            var intact = await Run(signed);
            Assert.Equal(ProcessingFile.StatusCode.KEEEXED, intact.verified);
            Assert.Equal(KXLocation.StatusCode.OK, intact.location.Status);
            Assert.Equal(5.3698, intact.location.Longitude);
            Assert.Equal(ProcessingFile.StatusCode.TIMESTAMPED, intact.timestamp.Status);
            Assert.Equal(intact.timestamp.Idx, intact.timestamp.Timestamp.topicIdx);

            var modified = await Run(changed);
            // A modified file raises neither GotLocation nor GotTimestamp, so both stay null.
            Assert.Equal(ProcessingFile.StatusCode.MODIFIED, modified.verified);
            Assert.Null(modified.location);
            Assert.Null(modified.timestamp);
            // A file that was never signed reads as ORIGINAL, not MODIFIED.
            Assert.Equal(ProcessingFile.StatusCode.ORIGINAL, (await Run(unsigned)).verified);
        }

        /// <summary>The status at Verified, the location at GotLocation and the file at GotTimestamp (null when not raised).</summary>
        private static async Task<(ProcessingFile.StatusCode verified, KXLocation location, ProcessingFile timestamp)> Run(string path)
        {
            // Handlers are attached before Run so that no event is missed.
            var worker = new FileInformationWorker(path);
            KXLocation location = null;
            ProcessingFile timestamp = null;
            // Verified always comes first and ends the first wait; GotTimestamp completes the
            // second.
            var verified = new TaskCompletionSource<ProcessingFile.StatusCode>();
            var done = new TaskCompletionSource<bool>();
            worker.Verified += (s, e) => verified.TrySetResult(e.File.Status);
            worker.GotLocation += (s, e) => location = e.File.Location;
            worker.GotTimestamp += (s, e) => { timestamp = e.File; done.TrySetResult(true); };
            worker.Run();
            var status = await verified.Task;
            // An intact file gets up to 20000 ms to be timestamped; any other status only waits
            // 500 ms, long enough to show that no timestamp comes.
            await Task.WhenAny(done.Task, Task.Delay(status == ProcessingFile.StatusCode.KEEEXED ? 20000 : 500));
            return (status, location, timestamp);
        }

        [Fact]
        public async Task WithoutSessionTheFileIsSignedAndFiledAsNonLoginUser()
        {
            // No sign-in, so the service files with no user session.
            await Start(null, signIn: false);
            int failed = 0;
            EventHandler<EventArgs> counter = (s, e) => failed++;
            FileProcessingService.Instance.TimestampFailed += counter;
            // The first file's FileProcessed listener throws: the queue still goes on to the next.
            EventHandler<PhotoProofLibrary.Args.ProcessedFileEventArgs> throwing = null;
            // The handler removes itself before it throws, so only the first file's event reaches
            // it and the queue's handling of that throw is what is tested.
            throwing = (s, e) => { FileProcessingService.Instance.FileProcessed -= throwing; throw new InvalidOperationException(); };
            FileProcessingService.Instance.FileProcessed += throwing;
            try
            {
                var first = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg");
                File.WriteAllBytes(first, Camera());
                FileProcessingService.Instance.AddFileToProcess(new ProcessingFile(first, LocationService.Instance.Location));
                // The second file must still come through after the first file's listener threw.
                var file = await Process(Camera());

                Assert.Equal(ProcessingFile.StatusCode.NONLOGINUSER, file.Status);
                Assert.EndsWith("_MISC_NOTIMESTAMP.jpg", file.FilePath);
                Assert.Equal(KFileEx.KSTATE.PROTECTED, (await Verify(file.FilePath)).state);
                // Missing a timestamp for lack of a session does not count as a failure.
                Assert.Equal(0, failed);
            }
            finally
            {
                FileProcessingService.Instance.TimestampFailed -= counter;
            }
        }

        [Fact]
        public async Task ServerDownGivesCannotTimestampAndTimestampFailedAndTheFileIsStillFiled()
        {
            await Start("\"expertiser\": 1");
            CreateAndOpen("Expertiser un objet", null);
            int failed = 0;
            EventHandler<EventArgs> counter = (s, e) => failed++;
            FileProcessingService.Instance.TimestampFailed += counter;
            server.Post("/test/unavailable", "{\"on\": true}").EnsureSuccessStatusCode();
            try
            {
                var file = await Process(Camera());

                Assert.Equal(ProcessingFile.StatusCode.CANNOTTIMESTAMP, file.Status);
                Assert.Equal(1, failed);
                // The expected path is the picture folder joined with the name that BuildFileName
                // gives for MISC and these two flags.
                Assert.Equal(Path.Combine(Folder, file.BuildFileName("MISC", true, false)), file.FilePath);
                Assert.True(File.Exists(file.FilePath));
                Assert.Equal(KFileEx.KSTATE.PROTECTED, (await Verify(file.FilePath)).state);
            }
            finally
            {
                // Switched back off even when the test fails, since the server and its state are
                // shared by every test of the collection.
                server.Post("/test/unavailable", "{\"on\": false}");
                FileProcessingService.Instance.TimestampFailed -= counter;
            }
        }
    }
}
