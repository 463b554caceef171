/*
 * Checks parts of the PhotoProof library without a device: signing and verifying photo metadata,
 * building signed and unsigned file names, the location service's status and position, and the
 * permission checks. The static constructor prepares a private temp folder, sets GARROVIA_DATA to
 * it unless already set, stubs Xamarin.Forms' platform services when none exist and registers
 * TestLocation. Photo writes a JPEG-shaped file holding Metadata's marker text. Sign checks that
 * this file first verifies as MODIFIED, then signs it with the passphrase, and Verify reads the
 * signed metadata back. Listen drives the location service through the GARROVIA_GPS variable.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using DeviceScreen;
using PhotoProofLibrary;
using PhotoProofLibrary.Args;
using PhotoProofLibrary.Service;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XamarinAlrelioCore.representations;
using XamarinAlrelioCore.signature;
using XamarinAlrelioCore.signer;
using Xunit;

namespace GarroVia.Tests
{
    public class PhotoLibraryTests
    {
        /// <summary>
        /// Used both to derive the address written into the photo's metadata and to sign the file.
        /// </summary>
        private const string Passphrase = "photo passphrase";
        /// <summary>
        /// A folder unique to this run, so photo files from other runs never mix in.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "garrovia-photolib-" + Guid.NewGuid().ToString("N"));

        static PhotoLibraryTests()
        {
            Directory.CreateDirectory(Folder);
            // Set only when empty, so a value given from outside is kept.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GARROVIA_DATA")))
                Environment.SetEnvironmentVariable("GARROVIA_DATA", Folder);
            // Reading Device.PlatformServices throws InvalidOperationException when none is set;
            // only then is the proxy installed.
            try { var services = Device.PlatformServices; }
            catch (InvalidOperationException) { Device.PlatformServices = DispatchProxy.Create<IPlatformServices, TestPlatform>(); }
            DependencyService.Register<ISpecificLocation, TestLocation>();
        }

        /// <summary>Only what DependencyService needs of the platform: the assemblies to scan.</summary>
        public class TestPlatform : DispatchProxy
        {
            /// <summary>
            /// Any other platform call throws NotSupportedException naming the method, so an
            /// unexpected use shows up at once.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) =>
                method.Name == "GetAssemblies" ? AppDomain.CurrentDomain.GetAssemblies() : throw new NotSupportedException(method.Name);
        }

        /// <summary>The device's mock-location check, answering as on a device without mock locations.</summary>
        public class TestLocation : ISpecificLocation
        {
            /// <summary>
            /// A null location is unavailable; any other is reported as a real one, never as
            /// mocked.
            /// </summary>
            public KXLocation.StatusCode IsMockLocation(KXLocation location) => location == null ? KXLocation.StatusCode.UNAVAILABLE : KXLocation.StatusCode.OK;
            public ProcessingFile GetLocationFromFile(ProcessingFile processingFile) => processingFile;
        }

        /// <summary>A photo holding the marker lines Metadata writes, as the pipeline's metadata step leaves it.</summary>
        private static ProcessingFile Photo()
        {
            // Fixed values that the signing test later reads back as strings from the metadata.
            var location = new KXLocation { Status = KXLocation.StatusCode.OK, Latitude = 48.8566, Longitude = 2.3522, Altitude = 35.5, Accuracy = 4 };
            var file = new ProcessingFile(Path.Combine(Folder, Guid.NewGuid() + ".jpg"), location) { Category = "CAR" };
            var user = new LoggedUser { ProfileIdx = "xprofile-idx", Type = LoggedUser.UserType.Alrelio };
            var meta = new Metadata(file, user, new BitcoinSignature(Passphrase).address, false);
            // Latin1 maps each of these characters to one byte, so the content starts with the
            // JPEG start marker FF D8 and ends with the end marker FF D9, with the metadata text
            // between them.
            File.WriteAllBytes(file.FilePath, Encoding.Latin1.GetBytes("\u00ff\u00d8JFIF photo bytes\n" + meta.KXMeta + "\n\u00ff\u00d9"));
            return file;
        }

        private static async Task<KFileEx.KSTATE> Sign(string path)
        {
            // Opened for read and write because signing writes into the same stream it has just
            // verified.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.ReadWrite))
            {
                var signer = new KFileEx(path);
                Assert.Equal(KFileEx.KSTATE.MODIFIED, await signer.Verify(stream));
                return await signer.AlrelioWithSignature(stream, Passphrase);
            }
        }

        private static async Task<KMetadata> Verify(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                // Verify's own result is not used here; the caller checks the state carried by the
                // metadata.
                var verifier = new KFileEx(path);
                await verifier.Verify(stream);
                return verifier.ToMetadata();
            }
        }

        [Fact]
        public async Task SignedMetadataVerifiesProtectedAndGivesBackItsLocation()
        {
            var file = Photo();
            Assert.Equal(KFileEx.KSTATE.PROTECTED, await Sign(file.FilePath));

            var meta = await Verify(file.FilePath);
            Assert.Equal(KFileEx.KSTATE.PROTECTED, meta.state);
            Assert.Equal("OK", meta.GetPhotoProofLocationStatusCode());
            Assert.Equal("48.8566", meta.GetPhotoProofLocationLatitude());
            Assert.Equal("2.3522", meta.GetPhotoProofLocationLongitude());
            Assert.Equal("35.5", meta.GetPhotoProofLocationAltitude());
            Assert.Contains("CAR", meta.references);
        }

        [Fact]
        public async Task FileNameTakesAGuidBeforeSigningAndTheIdxAfter()
        {
            var file = Photo();
            // The date prefix is the sortable form with colons made dashes, plus "Z_"; 12:30:05,
            // for example, becomes 12-30-05.
            var date = file.Date.ToString("s").Replace(":", "-") + "Z_";
            var before = file.BuildFileName("CAR", false, false);
            // Before signing, with both flags false, the name holds a 36-character GUID and ends
            // in _NOLOCATION_NOTIMESTAMP; each call draws a new GUID.
            Assert.Matches("^" + date + "[0-9a-f-]{36}_CAR_NOLOCATION_NOTIMESTAMP\\.jpg$", before);
            Assert.NotEqual(before, file.BuildFileName("CAR", false, false));

            await Sign(file.FilePath);
            file.Idx = (await Verify(file.FilePath)).mainIdx;
            file.Status = ProcessingFile.StatusCode.KEEEXED;
            // Once signed, the name takes the first 11 characters of the idx. A KEEEXED file with
            // both flags set adds no suffix, and CANNOTTIMESTAMP with the timestamp flag false
            // adds _NOTIMESTAMP.
            Assert.Equal(date + file.Idx.Substring(0, 11) + "_CAR.jpg", file.BuildFileName("CAR", true, true));
            file.Status = ProcessingFile.StatusCode.CANNOTTIMESTAMP;
            Assert.Equal(date + file.Idx.Substring(0, 11) + "_CAR_NOTIMESTAMP.jpg", file.BuildFileName("CAR", true, false));
        }

        private static async Task<LocationStatusEventArgs> Listen(string gps)
        {
            var service = LocationService.Instance;
            // Continuations run asynchronously, so the awaiting test does not resume inside the
            // service's event raise.
            var changed = new TaskCompletionSource<LocationStatusEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<LocationStatusEventArgs> handler = (s, e) => changed.TrySetResult(e);
            // The position reported comes from GARROVIA_GPS as "latitude,longitude,altitude";
            // unset means no position.
            Environment.SetEnvironmentVariable("GARROVIA_GPS", gps);
            service.LocationStatusChanged += handler;
            try
            {
                await service.StartListening();
                // Fails the test if no status change arrives within 10 seconds.
                Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(10000)));
                return changed.Task.Result;
            }
            finally
            {
                // Unsubscribes, stops listening and clears the variable even when an assertion
                // failed, so later runs start with no position.
                service.LocationStatusChanged -= handler;
                await service.StopListening();
                Environment.SetEnvironmentVariable("GARROVIA_GPS", null);
            }
        }

        [Fact]
        public async Task LocationServiceGivesTheDevicePositionOnlyWhenThereIsOne()
        {
            // Clears the singleton field so this test starts from a new service, then drops any
            // stored location.
            typeof(LocationService).GetField("locationService", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var service = LocationService.Instance;
            service.DeleteLocation();
            Environment.SetEnvironmentVariable("GARROVIA_GPS", null);
            await service.StartListening();
            // Listening with no position yet reads SEARCHING, and stopping reads NOTLISTENING.
            Assert.Equal(KXLocation.StatusCode.SEARCHING, service.Status);
            await service.StopListening();
            Assert.Equal(KXLocation.StatusCode.NOTLISTENING, service.Status);

            var none = await Listen(null);
            Assert.Equal(KXLocation.StatusCode.UNAVAILABLE, none.LocationStatus);

            var fix = await Listen("45.1885,5.7245,212");
            Assert.Equal(45.1885, fix.Location.Latitude);
            Assert.Equal(5.7245, fix.Location.Longitude);
            Assert.Equal(212, fix.Location.Altitude);
        }

        [Fact]
        public async Task NeededPermissionsCheckTrueOnlyWhenAllAreGranted()
        {
            var permissions = PermissionService.Instance;
            // Answers every pending permission prompt: Storage is denied and all others are
            // allowed.
            Action answer = () =>
            {
                foreach (var prompt in Prompts.Pending)
                    if (prompt.Kind == "permission")
                        Prompts.Answer(prompt, prompt.Message.Contains("Storage") ? "Deny" : "Allow");
            };
            Assert.False(await permissions.CheckNeededPermissions());
            Prompts.Changed += answer;
            try
            {
                // With Storage denied, the request returns false and the later check stays false.
                Assert.False(await permissions.RequestNeededPermissions());
                Assert.False(await permissions.CheckNeededPermissions());
                Prompts.Changed -= answer;

                // The library request asks for Storage alone, so exactly one permission prompt is
                // pending; allowing it makes both the request and the full check true.
                var request = permissions.RequestLibraryPermissions();
                var asked = Assert.Single(Prompts.Pending.FindAll(p => p.Kind == "permission"));
                Assert.Contains("Storage", asked.Message);
                Prompts.Answer(asked, "Allow");
                Assert.True(await request);
                Assert.True(await permissions.CheckNeededPermissions());
            }
            finally
            {
                // Removes the handler again in case an assertion failed before the removal above.
                Prompts.Changed -= answer;
            }
        }
    }
}
