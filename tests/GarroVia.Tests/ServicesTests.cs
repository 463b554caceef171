/*
 * Checks the persistence and session services without any UI: RealmService loading and migrating
 * stored data, ObjetSessionService writing objet changes through, and ApiException's message for
 * each error code. The static constructor gives every run its own GARROVIA_DATA folder, and each
 * test then uses StartFresh to delete the data file, optionally write stored text of an older
 * schema, and reopen RealmService by nulling its singleton. SessionWith puts an objet into the
 * session singleton by reflection, and Reopen serves both for a first load and to read back what
 * was persisted, as after an app restart. When the platform cannot post to a main thread,
 * InlinePlatformServices runs that work at once, so the events the services post still run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GarroVia.Exceptions;
using GarroVia.Localization;
using GarroVia.Models;
using GarroVia.Services;
using PhotoProofLibrary;
using Realms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace GarroVia.Tests
{
    // RealmService and ObjetSessionService are singletons over one data file: tests that use them
    // share this collection so they do not run at the same time.
    [Collection("Realm")]
    public class ServicesTests
    {
        /// <summary>
        /// Runs once before the class is first used; the Guid gives each run a data folder no other
        /// run shares, unless GARROVIA_DATA is already set.
        /// </summary>
        static ServicesTests()
        {
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GARROVIA_DATA")))
                Environment.SetEnvironmentVariable("GARROVIA_DATA", Path.Combine(Path.GetTempPath(), "garrovia-tests-" + Guid.NewGuid().ToString("N")));
        }

        public ServicesTests()
        {
            // The services post their events to the main thread: keep platform services that can.
            try
            {
                // A harmless call that throws if Xamarin.Forms has no platform services, which is
                // the cue to install the inline ones.
                Device.BeginInvokeOnMainThread(() => { });
            }
            catch (Exception)
            {
                Device.PlatformServices = new InlinePlatformServices();
            }
        }

        /// <summary>
        /// The path that a default RealmConfiguration resolves; the tests delete and rewrite this
        /// file as RealmService's data.
        /// </summary>
        private static string DataFile => new RealmConfiguration(null).DatabasePath;

        /// <summary>Opens RealmService again, as the app does at its next start.</summary>
        private static RealmService Reopen()
        {
            // Clearing _Instance makes the next Instance call reload everything from the data
            // file.
            typeof(RealmService).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return RealmService.Instance;
        }

        private static void StartFresh(string storedData = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(DataFile));
            // Deleting the file first makes every test start from an empty store, or from exactly
            // the text given.
            File.Delete(DataFile);
            if (storedData != null)
                File.WriteAllText(DataFile, storedData);
            // Reopening after the file is written makes RealmService load, and if needed migrate,
            // that text.
            Reopen();
        }

        private static ObjetSessionService SessionWith(Objet objet)
        {
            // The objet is set in place with no save, so each later session call is the step under
            // test.
            typeof(ObjetSessionService).GetProperty("CurrentObjet").SetValue(ObjetSessionService.Instance, objet);
            return ObjetSessionService.Instance;
        }

        [Fact]
        public void MigrationFromVersion1AddsRoomsAndMapsPhotoRooms()
        {
            // Stored as schema version 1 wrote it: photos' room in a lower-case "category" label.
            StartFresh(@"{""SchemaVersion"":1,""Objects"":{
                ""Objet"":[{""Name"":""Maison"",""Type"":1,""Goal"":3,""PhotosList"":[{""$ref"":""Photo:0""},{""$ref"":""Photo:1""}]},
                           {""Name"":""Colis"",""Type"":2,""Goal"":1,""PhotosList"":[]},
                           {""Name"":""Vase"",""Type"":0,""Goal"":1,""PhotosList"":[]}],
                ""Photo"":[{""Idx"":""p1"",""category"":""ROOM3""},{""Idx"":""p2"",""category"":""GARDEN""}]}}");

            // The first load after StartFresh is when the version 1 data gets migrated.
            var objets = RealmService.Instance.GetAllObjets();

            Assert.Equal(3, objets.Count);
            Assert.All(objets, o => Assert.True(o.IsMigrated));
            Assert.All(objets, o => Assert.Equal(Category.PrefixPerLang, o.CategoryPrefix));
            var maison = objets.Single(o => o.Name == "Maison");
            // Only the objet of type 1 with goal 3 receives rooms, numbered 1 to 5.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, maison.Categories.Select(c => c.Id));
            // Room names are the language prefix followed by the room number, so index 2 is room
            // 3.
            Assert.Equal(Category.PrefixPerLang + " 3", maison.Categories[2].Name);
            Assert.Empty(objets.Single(o => o.Name == "Vase").Categories);
            // Colis had type 2 with goal 1 and now has goal 3, while Vase keeps goal 1.
            Assert.Equal(3, objets.Single(o => o.Name == "Colis").Goal);
            Assert.Equal(1, objets.Single(o => o.Name == "Vase").Goal);
            // The old label ROOM3 maps to room 3; a label that names no room, such as GARDEN,
            // leaves Category null.
            Assert.Equal(3, maison.PhotosList.Single(p => p.Idx == "p1").Category);
            Assert.Null(maison.PhotosList.Single(p => p.Idx == "p2").Category);

            // The migrated data is written back under the new schema and is not migrated again.
            Assert.Equal(5, Reopen().GetAllObjets().Single(o => o.Name == "Maison").Categories.Count);
        }

        [Fact]
        public void MigrationFromVersion2OnlyMovesTransportSecuriserToGoal3()
        {
            StartFresh(@"{""SchemaVersion"":2,""Objects"":{""Objet"":[
                {""Name"":""Colis"",""Type"":2,""Goal"":1},{""Name"":""Maison"",""Type"":1,""Goal"":3},{""Name"":""Vase"",""Type"":0,""Goal"":1}]}}");

            var objets = RealmService.Instance.GetAllObjets();

            // The version 2 migration only moves goal 1 of type 2 objets to goal 3.
            Assert.Equal(3, objets.Single(o => o.Name == "Colis").Goal);
            Assert.Equal(1, objets.Single(o => o.Name == "Vase").Goal);
            // Unlike the version 1 migration, no rooms are added and no objet is flagged as
            // migrated.
            Assert.Empty(objets.Single(o => o.Name == "Maison").Categories);
            Assert.All(objets, o => Assert.False(o.IsMigrated));
        }

        [Fact]
        public void ObjetIsKeptAcrossRestart()
        {
            StartFresh();
            // Value starts at -1 so that the document's 1500 is what shows up after the restart.
            var session = SessionWith(new Objet { Name = "Vase", Type = Objet.ObjetType.MEUBLES, Goal = Objet.ObjetGoal.APPRECIER, Value = -1 });
            session.SetId(42);
            session.SetCategories(new List<Category> { new Category { Id = 7, Name = "Salon" } });
            session.AddPhoto(new Photo
            {
                Idx = "idx1",
                FilePath = "a.jpg",
                Position = "NORTH",
                Category = 7,
                Location = Location.From(new KXLocation { Latitude = 48.85, Longitude = 2.35, Status = KXLocation.StatusCode.OK }),
                Timestamp = new Timestamp { TimestampEpoch = 1500000000, TopicIdx = "topic" }
            });
            session.AddDocument(new Document { Type = DocumentType.MISC, FileName = "https://docs.example/r.pdf", Value = 1500, Currency = "EUR" });

            // Everything is read back through a new RealmService, so each assertion checks what
            // was stored, not what is held in memory.
            var objet = Reopen().GetAllObjets().Single();

            Assert.Equal(42, objet.Id);
            // The objet is expected as SECURED after these steps, and with Value and Currency
            // taken from its document.
            Assert.Equal(Objet.ObjetStatus.SECURED, objet.Status);
            Assert.Equal(1500, objet.Value);
            Assert.Equal("EUR", objet.Currency);
            Assert.Equal("Salon", objet.Categories.Single().Name);
            var photo = objet.PhotosList.Single();
            Assert.Equal(("idx1", "a.jpg", "NORTH", 7), (photo.Idx, photo.FilePath, photo.Position, photo.Category));
            Assert.Equal(48.85, photo.Location.Latitude);
            // The location status is stored as its integer value.
            Assert.Equal((int)KXLocation.StatusCode.OK, photo.Location.Status);
            Assert.Equal(1500000000, photo.Timestamp.TimestampEpoch);
            Assert.Equal("https://docs.example/r.pdf", objet.DocumentsList.Single().FileName);
        }

        [Fact]
        public void DeleteAllDocumentsOfObjetWithoutPhotos()
        {
            StartFresh();
            var session = SessionWith(new Objet { Name = "Vase" });
            session.AddDocument(new Document { Type = DocumentType.APPRAISE_REPORT, FileName = "https://docs.example/r.pdf" });

            // The objet has no photos, so only the document list is emptied.
            session.DeleteAllDocuments();

            Assert.Empty(session.CurrentObjet.DocumentsList);
            // A new instance must find no Document at all, so the deletion reached the store.
            Assert.Empty(Reopen().RealmInstance.All<Document>());
        }

        [Fact]
        public void ContainsPhotoTransportStatusNeedsATransportObjet()
        {
            // Both a missing objet and an objet that is not a transport make the check throw
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => SessionWith(null).ContainsPhotoTransportStatus(TransportStatus.AFTER_PACKING));
            Assert.Throws<ArgumentNullException>(() => SessionWith(new Objet { Type = Objet.ObjetType.CLASSIC }).ContainsPhotoTransportStatus(TransportStatus.AFTER_PACKING));
        }

        [Fact]
        public void ErrorCodeMessagePerCode()
        {
            var expected = new Dictionary<int, string>
            {
                [ApiException.ErrorCodes.UnregisteredLocalError] = Loc.Error_LocalUnattended,
                [ApiException.ErrorCodes.NoTokenProvided] = Loc.Error_NoTokenProvided,
                [ApiException.ErrorCodes.UnregisteredRalrimexError] = Loc.Error_UnregisteredRalrimexError,
                [ApiException.ErrorCodes.BadUsernameOrPassword] = Loc.Error_BadUsernameOrPassword,
                [ApiException.ErrorCodes.AccountBlocked] = Loc.Error_AccountBlocked,
                [ApiException.ErrorCodes.AccountInactive] = Loc.Error_AccountInactive,
                [ApiException.ErrorCodes.ServerUnavailable] = Loc.Error_ServerUnavailable,
                [ApiException.ErrorCodes.AppVersionTooOld] = Loc.Transport_AppExpiredStore_Message,
                [ApiException.ErrorCodes.BadToken] = Loc.Error_Default,
            };

            // Nine distinct non-null messages mean no two codes share a message and each one is
            // defined.
            Assert.Equal(9, expected.Values.Distinct().Count());
            Assert.DoesNotContain(null, expected.Values);
            foreach (var pair in expected)
                Assert.Equal(pair.Value, new ApiException { ErrorCode = pair.Key }.ErrorCodeMessage);
        }

        /// <summary>Runs main-thread work inline: the tests have no UI thread.</summary>
        private class InlinePlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => false;
            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
            public string RuntimePlatform => "Test";
            /// <summary>
            /// Runs the action on the calling thread, so events the services post happen before the
            /// call returns.
            /// </summary>
            public void BeginInvokeOnMainThread(Action action) => action();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            /// <summary>
            /// The members below throw NotSupportedException, so any test that reaches them fails
            /// at once.
            /// </summary>
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public Color GetNamedColor(string name) => throw new NotSupportedException();
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        }
    }
}
