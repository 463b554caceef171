/*
 * Calls the PhotoProofLibrary services and KxDirectory the way an app would. Folder writes
 * JPEG-like files carrying Metadata marker lines, and KxDirectory verifies, stamps or signs them
 * and yields timestamp requests that the server then accepts. RefreshInformationService reports
 * only through events, which Raised awaits. Raised subscribes, runs an action, returns the n-th
 * event's args and always unsubscribes. Shared instances (RestApi, OrangeService,
 * RefreshInformationService, FileProcessingService, OrientationService) keep state from test to
 * test. Tests therefore set rest.token themselves, clear _Instance by reflection, or undo their
 * subscriptions and device rotation in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Android.Views;
using AndroidLauncher;
using PhotoProof.Android.inherite;
using PhotoProofLibrary;
using PhotoProofLibrary.Args;
using PhotoProofLibrary.Interface;
using PhotoProofLibrary.Service;
using XamarinAlrelioCore.exceptions;
using XamarinAlrelioCore.models;
using XamarinAlrelioCore.representations;
using XamarinAlrelioCore.services;
using XamarinAlrelioCore.signature;
using XamarinAlrelioCore.signer;
using Xunit;

namespace GarroVia.Tests
{
    /// <summary>
    /// 004 and 003 called as libraries: bulk stamping through 002's KxDirectory, the credit and
    /// cloud-space refresh, orientation through 002's IOrientation as MainActivity registers it.
    /// </summary>
    [Collection("Server")]
    public class LibraryTests
    {
        /// <summary>
        /// Passphrase supplies both the address written into each Metadata and the key used to
        /// sign. That is why the signatures' publicKey matches the same address.
        /// </summary>
        private const string Passphrase = "folder passphrase";
        private readonly ServerFixture server;
        private readonly RestApi rest = RestApi.GetInstance();

        public LibraryTests(ServerFixture server)
        {
            this.server = server;
            rest.version = "1.0.0";
        }

        /// <summary>A folder of photos holding the marker lines 003's Metadata writes.</summary>
        private static string Folder(int photos)
        {
            // Each call gets its own temp folder, so tests never see one another's photos.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "garrovia-library-" + Guid.NewGuid().ToString("N"))).FullName;
            var user = new LoggedUser { ProfileIdx = "xprofile-idx", Type = LoggedUser.UserType.Alrelio };
            for (int i = 0; i < photos; i++)
            {
                // Latitude changes with i, so each photo carries different metadata.
                var location = new KXLocation { Status = KXLocation.StatusCode.OK, Latitude = 48.85 + i, Longitude = 2.35, Altitude = 35, Accuracy = 4 };
                var file = new ProcessingFile(Path.Combine(folder, "photo" + i + ".jpg"), location) { Category = "CAR" };
                var meta = new Metadata(file, user, new BitcoinSignature(Passphrase).address, false);
                // The first photo's marker lines start just before the 16 KB read boundary.
                var head = ("\u00ff\u00d8JFIF photo " + i + "\n").PadRight(i == 0 ? 16321 : 0);
                // With Latin1, one character is one byte. For photo 0 the padded head takes 16321
                // bytes, leaving 63 bytes of marker text before the 16384-byte boundary;
                // PadRight(0) leaves the other heads as they are.
                File.WriteAllBytes(file.FilePath, Encoding.Latin1.GetBytes(head + meta.KXMeta + "\n\u00ff\u00d9"));
            }
            return folder;
        }

        /// <summary>
        /// This is the ClientsTests helper fixed at security level 1. credits has to begin with a
        /// comma when it is not empty.
        /// </summary>
        private async Task<Credentials> NewAccount(string credits)
        {
            string email = Guid.NewGuid().ToString("N") + "@example.org";
            Assert.True(await new Authentication().register("Ann", "Lee", email, "pass word", 1, "FR", "test", false));
            server.Post("/test/credits", "{\"email\":\"" + email + "\"" + credits + "}");
            var credentials = await new Authentication().authenticate(email, "pass word", 1);
            rest.token = credentials.token;
            return credentials;
        }

        /// <summary>The event args of the times-th event raised once action runs.</summary>
        private static async Task<T> Raised<T>(Action<EventHandler<T>> add, Action<EventHandler<T>> remove, Func<Task> action, int times = 1)
        {
            // RunContinuationsAsynchronously keeps the awaiting test code from running inline
            // inside the event raiser's handler call.
            var raised = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            int count = 0;
            // Only the times-th event completes the task. TrySetResult keeps any later events from
            // throwing.
            EventHandler<T> handler = (s, e) => { if (++count == times) raised.TrySetResult(e); };
            add(handler);
            try
            {
                await action();
                // WaitAsync throws a TimeoutException if the event never arrives within 15 s.
                return await raised.Task.WaitAsync(TimeSpan.FromSeconds(15));
            }
            finally
            {
                // The handler is removed even after a timeout or a throw, so it cannot complete on
                // events from later tests.
                remove(handler);
            }
        }

        private static Task<RefreshedEventArgs> Refreshed(RefreshInformationService service, int times = 1)
        {
            return Raised<RefreshedEventArgs>(h => service.Refreshed += h, h => service.Refreshed -= h, service.Refresh, times);
        }

        [Fact]
        public async Task FolderIsVerifiedStampedAndItsTimestampRequestsAccepted()
        {
            var folder = new KxDirectory(Folder(3));
            Assert.Equal(3, folder.Count());
            await folder.Verify();
            // Files that have markers but no stamp yet read as MODIFIED, and they produce no
            // timestamp request.
            Assert.All(folder.result, m => Assert.Equal(KFileEx.KSTATE.MODIFIED, m.state));
            Assert.Empty(folder.GetTimestampRequest());

            await folder.Alrelio();
            // Alrelio appends to result, so the first three entries are the earlier Verify results
            // and the stamped ones start at index 3.
            var stamped = folder.result.Skip(3).ToList();
            Assert.All(stamped, m => Assert.Equal(KFileEx.KSTATE.VALID, m.state));
            var requests = folder.GetTimestampRequest();
            // There is one request for each stamped file, in the same order, and each request's
            // topicIdx is that file's mainIdx.
            Assert.Equal(stamped.Select(m => m.mainIdx), requests.Select(r => r.topicIdx));
            Assert.All(requests, r => Assert.NotNull(r.btcId));
            await folder.Alrelio();
            // A second Alrelio run yields the same topic idxs.
            Assert.Equal(requests.Select(r => r.topicIdx), folder.GetTimestampRequest().Select(r => r.topicIdx));

            // Three credits are seeded, one for each request stamped below.
            await NewAccount(",\"timestamp\":3");
            foreach (var request in requests)
                Assert.Equal(request.topicIdx, (await rest.Timestamp(request)).topicIdx);
        }

        [Fact]
        public async Task FolderSignedWithPassphraseVerifiesProtectedUntilAFileChanges()
        {
            string path = Folder(2), chunk = Path.Combine(path, "photo1.jpg");
            // photo1 made exactly one read chunk (16 KB) long
            File.WriteAllBytes(chunk, File.ReadAllBytes(chunk).Concat(new byte[16384 - new FileInfo(chunk).Length]).ToArray());
            var folder = new KxDirectory(path);
            await folder.AlrelioWithSignature(Passphrase);
            await folder.AlrelioWithSignature(Passphrase);
            // The assertions read the result after the second run: every file is PROTECTED and has
            // exactly one signature, from the passphrase's address.
            Assert.All(folder.result, m => Assert.Equal(KFileEx.KSTATE.PROTECTED, m.state));
            Assert.All(folder.result, m => Assert.Equal(new BitcoinSignature(Passphrase).address, m.signatures.Single().publicKey));

            string changed = folder.result[0].path;
            var bytes = File.ReadAllBytes(changed);
            // Flipping one bit in the head text, outside the markers, makes that file MODIFIED
            // while the other stays PROTECTED.
            bytes[5] ^= 0x01;
            File.WriteAllBytes(changed, bytes);
            var check = new KxDirectory(path);
            await check.Verify();
            Assert.Equal(KFileEx.KSTATE.MODIFIED, check.result.Single(m => m.path == changed).state);
            Assert.Equal(KFileEx.KSTATE.PROTECTED, check.result.Single(m => m.path != changed).state);
            // A folder that has only been verified gives no timestamp requests.
            Assert.Empty(check.GetTimestampRequest());
        }

        [Fact]
        public async Task RefreshReportsTheCreditsOfAnAlrelioUser()
        {
            var ann = await NewAccount(",\"timestamp\":4");
            var service = RefreshInformationService.Instance;
            // An Alrelio-type user with a valid token makes Refresh ask for the remaining credits.
            service.LoggedUser = new LoggedUser { Type = LoggedUser.UserType.Alrelio, Email = ann.email, ProfileIdx = ann.profileIdx, AlrelioToken = new AlrelioAccessToken { token = ann.token } };

            var refreshed = await Refreshed(service);
            Assert.Same(service.LoggedUser, refreshed.loggeduser);
            Assert.Equal("4", refreshed.remainingCredits.timestamp);
            // The "4" in the event is also kept as the number 4 in TimestampLeft.
            Assert.Equal(4, service.TimestampLeft);

            // A refresh that fails reports an error, not the credits of the last one.
            rest.token = "expired";
            await Raised<GotErrorEventArgs>(h => service.GotError += h, h => service.GotError -= h, service.Refresh);
            // The failed refresh leaves TimestampLeft at -2, not at the earlier 4.
            Assert.Equal(-2, service.TimestampLeft);
        }

        [Fact]
        public async Task RefreshReportsTheCloudSpaceOfAnOrangeUser()
        {
            var orange = OrangeService.GetInstance();
            string email = Guid.NewGuid().ToString("N") + "@orange.example", location;
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["email"] = email, ["password"] = "secret", ["state"] = "PhotoProofOrange_ANDROID", ["redirect_uri"] = orange.RedirectUrl()
                });
                location = (await client.PostAsync(server.Url + "/openidconnect/fr/v1/authorize", form)).Headers.Location.ToString();
            }
            var token = await orange.DoAuthenticate(location);
            // Credits are seeded for the account that DoAuthenticate created from this email.
            server.Post("/test/credits", "{\"email\":\"" + email + "\",\"timestamp\":2}");
            // The upload makes the free space differ from that of an empty cloud.
            await orange.UploadPhoto("photo.jpg", new MemoryStream(new byte[1000]));
            var service = RefreshInformationService.Instance;
            service.LoggedUser = new LoggedUser { Type = LoggedUser.UserType.Orange, Email = email, OrangeToken = token };

            // The Orange branch reports, then the finally block: the last one is what a listener keeps.
            var refreshed = await Refreshed(service, 2);
            // freespace is cast to long, the type that the event and the service hold.
            long free = (long)(await orange.GetCloudSpace()).freespace;
            Assert.Equal(free, refreshed.orangeCloudSpaceLeft);
            Assert.Equal(free, service.OrangeCloudSpaceLeft);
            Assert.Equal("2", refreshed.remainingCredits.timestamp);
        }

        [Fact]
        public async Task RefreshWithARejectedTokenAndNoCreditsYetIsAnError()
        {
            // Clearing _Instance makes Instance build a new service, so no TimestampLeft is left
            // over from earlier tests.
            typeof(RefreshInformationService).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var service = RefreshInformationService.Instance;
            rest.token = "expired";
            service.LoggedUser = new LoggedUser { Type = LoggedUser.UserType.Alrelio, AlrelioToken = new AlrelioAccessToken { token = "expired" } };

            var error = await Raised<GotErrorEventArgs>(h => service.GotError += h, h => service.GotError -= h, service.Refresh);
            // The rejected token surfaces in GotError as a KXException.
            Assert.IsType<KXException>(error.exception);
            Assert.Equal(-2, service.TimestampLeft);
        }

        [Fact]
        public async Task UploadQueueGoesOnAfterAnUploadThatThrows()
        {
            AndroidTests.StartApp(false);
            var ann = await NewAccount("");
            // The "refused" access token makes every upload of the queue fail.
            OrangeService.GetInstance().SetToken(new OrangeAccessToken { access_token = "refused", alrelio_token = ann.token });
            var service = FileProcessingService.Instance;
            int failed = 0;
            EventHandler<EventArgs> counter = (s, e) => failed++;
            service.UploadFailed += counter;
            try
            {
                // Photos deleted once queued: the refused upload throws as it renames them _NOCLOUD.
                for (int i = 0; i < 2; i++)
                    service.AddFileToUpload(new UploadingFile { FileName = "gone.jpg", FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".jpg"), FileStream = new MemoryStream(new byte[10]) });
                // The loop polls every 100 ms for up to 10 s, stopping once both failures have
                // been counted.
                for (int i = 0; i < 100 && failed < 2; i++)
                    await Task.Delay(100);
                // Two failures mean the queue went on to the second file after the first one
                // threw.
                Assert.Equal(2, failed);
            }
            finally
            {
                service.UploadFailed -= counter;
            }
        }

        [Fact]
        public async Task OrangeRefreshWithAnUnknownRefreshTokenIsNotAuthorized()
        {
            var ann = await NewAccount("");
            OrangeService.GetInstance().SetToken(new OrangeAccessToken { access_token = "old", refresh_token = "unknown", alrelio_token = ann.token });
            // A refresh token the server does not know maps to NotAuthorized.
            var e = await Assert.ThrowsAsync<KXException>(() => OrangeService.GetInstance().RefreshToken());
            Assert.Equal(KXException.KXExceptionCode.NotAuthorized, e.Code);
        }

        [Fact]
        public void OrientationFollowsTheDeviceWhileStarted()
        {
            // Starting the app registers IOrientation, which OrientationService reads.
            AndroidTests.StartApp(false);
            var service = OrientationService.Instance;
            var changes = new List<OrientationChangedEventArgs>();
            EventHandler<OrientationChangedEventArgs> handler = (s, e) => changes.Add(e);
            service.OrientationChanged += handler;
            try
            {
                service.Start();
                // Pumping after the 90° rotation delivers a single Portrait-to-Landscape change.
                AndroidStandIn.Device.Rotate(SurfaceOrientation.Rotation90);
                Phone.Pump();
                var change = Assert.Single(changes);
                Assert.Equal((Orientation.Portrait, Orientation.Landscape), (change.OldOrientation, change.NewOrientation));
                Assert.Equal(Orientation.Landscape, service.CurrentOrientation);

                // After Stop, rotating raises no event, but CurrentOrientation still reads the
                // device and gives UpsideDownPortrait.
                service.Stop();
                AndroidStandIn.Device.Rotate(SurfaceOrientation.Rotation180);
                Phone.Pump();
                Assert.Single(changes);
                Assert.Equal(Orientation.UpsideDownPortrait, service.CurrentOrientation);
            }
            finally
            {
                service.OrientationChanged -= handler;
                service.Stop();
                // The device is turned back to 0° so that later tests start in Portrait.
                AndroidStandIn.Device.Rotate(SurfaceOrientation.Rotation0);
            }
        }
    }
}
