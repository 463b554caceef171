using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using AndroidLauncher;
using AndroidStandIn;
using GarroVia.Localization;
using GarroVia.Models;
using GarroVia.Pages.Objets;
using GarroVia.Services;
using PhotoProofLibrary;
using Realms;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace GarroVia.Tests
{
    /// <summary>
    /// The objet jobs on the Android stand-in's screen, behind the login check (the session set up as
    /// Login sets it, then the main menu as LoginPage opens it), against the server stand-in; then
    /// the capture rules of ObjetSessionService that those jobs rest on.
    /// </summary>
    [Collection("Server")]
    public class ObjetTests : IDisposable
    {
        /// <summary>
        /// Shared by every class in the "Server" collection; gives the base Url and a Post used to
        /// play the backend's side, such as posting an appraisal.
        /// </summary>
        private readonly ServerFixture server;
        private readonly ITestOutputHelper output;
        /// <summary>
        /// Account signed in by the last Start. Its AuthToken is checked inside purchase links, and
        /// its Email is reused to sign in again after a restart.
        /// </summary>
        private User user;
        /// <summary>
        /// Screen text captured right after launch, before the session is set up; the restart test
        /// looks for the prefilled login entry in it.
        /// </summary>
        private string started;

        public ObjetTests(ServerFixture server, ITestOutputHelper output)
        {
            this.server = server;
            this.output = output;
        }

        /// <summary>
        /// xUnit calls this after every test in the class; the teardown is left to AndroidTests'
        /// own Dispose.
        /// </summary>
        public void Dispose()
        {
            new AndroidTests().Dispose();
        }

        /// <summary>
        /// Starts the app as a new process (a new device unless keepData), sets up the session of a
        /// new account with the credits (or of the given email) and opens the main menu on the main
        /// thread, as LoginPage does after a successful login.
        /// </summary>
        private string Start(string credits, bool keepData = false, string email = null)
        {
            // Without keepData, the app starts as on a new device: no Realm database and every
            // PhotoProof pop-up flag set to show again.
            if (!keepData)
            {
                // Forces AndroidTests' static constructor to have run before the Realm database
                // path is read below.
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(AndroidTests).TypeHandle);
                var data = new RealmConfiguration(null).DatabasePath;
                // File.Delete throws when the folder is missing, so the folder is created first;
                // deleting a missing file in an existing folder is fine.
                Directory.CreateDirectory(Path.GetDirectoryName(data));
                File.Delete(data);
                // The rooms test dismisses one of these pop-ups with "Ne plus afficher", so each
                // fresh start has to turn them back on.
                PhotoProof.Helpers.Settings.ShowPhotoFormsPopUp = PhotoProof.Helpers.Settings.ShowPhotoPopUp = true;
                PhotoProof.Helpers.Settings.ShowPhotoPopUpValorisation = PhotoProof.Helpers.Settings.ShowDocPopUp = true;
            }
            // Clearing both singletons' _Instance fields, even with keepData, makes the new
            // process build fresh services. Objets then come back only from the Realm file, not
            // from the previous test's memory.
            foreach (var service in new[] { typeof(RealmService), typeof(ObjetSessionService) })
                service.GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            started = AndroidTests.StartApp(true);
            output.WriteLine("(app started)\n" + started);
            // credits is a JSON fragment of counts per kind, such as "\"expertiser\": 1"; null
            // gives an account without credits. The async sign-in runs on the thread pool, and the
            // test blocks on its result.
            user = Task.Run(() => Session.SignIn(server, credits, email)).Result;
            // Navigation has to run on the app's main thread; the Pump below lets the posted call
            // run before the screen is read.
            MainThread.Post(() => PageNavigationService.Instance.NavigateToMainMenuAsRoot());
            Phone.Pump();
            var screen = Phone.Screen();
            output.WriteLine("(session set up, main menu opened)\n" + screen);
            return screen;
        }

        /// <summary>Types one command on the screen (null: only looks); with until, goes on watching the screen until it shows that text.</summary>
        private string Do(string command, string until = null)
        {
            // With a null command, only reads the screen. Every screen seen while waiting is
            // appended, so the returned text also holds short-lived content such as a toast. At
            // most 100 pumps of 0.2 are made. If until never shows, the method returns without
            // failing and leaves the check to the caller's assertion.
            var screen = new StringBuilder(command == null ? Phone.Screen() : Phone.Do(command));
            for (int i = 0; until != null && i < 100 && !screen.ToString().Contains(until); i++)
            {
                Phone.Pump(0.2);
                screen.Append(Phone.Screen());
            }
            output.WriteLine("> " + command + "\n" + screen);
            return screen.ToString();
        }

        /// <summary>Runs the app's code on its main thread until it is done.</summary>
        private static void OnMain(Func<Task> action)
        {
            Task task = null;
            // task is set inside the posted callback, so the loop waits for two things: the
            // callback to have run (task not null) and the task to finish. It gives up after 150
            // pumps of 0.1.
            MainThread.Post(() => task = action());
            for (int i = 0; i < 150 && (task == null || !task.IsCompleted); i++)
                Phone.Pump(0.1);
            // One more pump lets UI updates queued by the task's continuations reach the screen
            // before the caller reads it.
            Phone.Pump();
            // Rethrows any exception from the app's code into the test.
            task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Reads a raw text answer from one of the server's test endpoints, blocking until it
        /// arrives.
        /// </summary>
        private string Get(string path)
        {
            using (var client = new System.Net.Http.HttpClient())
                return client.GetStringAsync(server.Url + path).Result;
        }

        /// <summary>
        /// Runs an async RestService call on the thread pool and blocks for its result.
        /// </summary>
        private static T Server<T>(Func<Task<T>> call)
        {
            return Task.Run(call).Result;
        }

        /// <summary>Photos as the camera pipeline files them: a JPEG in the picture folder, added to the current objet.</summary>
        private static void AddPhotos(params Photo[] photos)
        {
            // The photos are written where the platform's ISpecificProcessing service says
            // pictures are stored.
            var folder = DependencyService.Get<ISpecificProcessing>().GetPictureStorageFolderAbsolutePath();
            foreach (var photo in photos)
            {
                // Each photo gets a new idx, which is "idx" plus 32 hex digits. It also gets a
                // file name derived from that idx and a timestamp of the current Unix time in
                // milliseconds.
                photo.Idx = "idx" + Guid.NewGuid().ToString("N");
                photo.FilePath = photo.Idx + ".jpg";
                photo.Timestamp = new Timestamp { TopicIdx = photo.Idx, TimestampEpoch = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
                File.WriteAllBytes(Path.Combine(folder, photo.FilePath), AndroidStandIn.Device.CameraImage());
                // Photos are added one at a time on the main thread, each waited for before the
                // next is filed.
                OnMain(() =>
                {
                    ObjetSessionService.Instance.AddPhoto(photo);
                    return Task.CompletedTask;
                });
            }
        }

        /// <summary>
        /// room goes into Category as a room Id, and transport is the stage; whatever is not given
        /// stays null.
        /// </summary>
        private static Photo Shot(string position, int? room = null, string transport = null)
        {
            return new Photo { Position = position, Category = room, TransportStatus = transport };
        }

        /// <summary>Opens CreateNewObjetPage from a main menu tile and creates the objet with that name.</summary>
        private Objet Create(string tile, string name)
        {
            // Returns the session's CurrentObjet reference once ViewObjetPage shows. Later
            // assertions therefore see changes the session makes to that same object, such as
            // documents after a refresh.
            Do("tap " + tile);
            Do("type NameEntry " + name);
            Assert.Contains("== ViewObjetPage", Do("tap Valider", "== ViewObjetPage"));
            return ObjetSessionService.Instance.CurrentObjet;
        }

        [Fact]
        public void MainMenuTilesOpenCreationWithCreditsAndPurchaseWithout()
        {
            Start("\"securiserTransport\": 1, \"expertiserTransport\": 1, \"expertiser\": 1, \"valoriser\": 1");
            // Each tuple holds the tile label, the expected page title, the Goal and Type fields
            // the page must carry, and the purchase kind used in the URL. For example, "Sécuriser
            // un transport" gives goal 1 and type 2.
            var tiles = new[]
            {
                ("Sécuriser un transport", Loc.CNO_TitleSecuriser, 1, 2, "securiserTransport"),
                ("Expertiser un transport", Loc.CNO_TitleSecuriser, 3, 2, "expertiserTransport"),
                ("Expertiser un objet", Loc.CNO_TitleExpertiser, 3, 0, "expertiser"),
                ("Valoriser un lieu", Loc.CNO_TitleValoriser, 3, 1, "valoriser"),
            };
            foreach (var (tile, title, goal, type, _) in tiles)
            {
                Assert.Contains("== CreateNewObjetPage \"" + title + "\"", Do("tap " + tile));
                // The creation page is the current page of the NavigationPage held in the
                // MasterDetailPage's Detail; its private Goal and Type fields are read by
                // reflection.
                var page = ((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).CurrentPage;
                Assert.Equal((goal, type), ((int)typeof(CreateNewObjetPage).GetField("Goal", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page),
                    (int)typeof(CreateNewObjetPage).GetField("Type", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page)));
                Assert.Contains("== MainMenuPage", Do("back"));
            }

            // A second account with no credits: every tile opens BuyCreditsPage on the purchase
            // URL for its kind. The test waits for the "non effectué" text shown in the page's
            // browser.
            Start(null);
            foreach (var (tile, _, _, _, kind) in tiles)
            {
                var screen = Do("tap " + tile, "non effectué");
                Assert.Contains("== BuyCreditsPage \"" + Loc.Buy_Title + "\"", screen);
                Assert.Contains("web Browser: " + server.Url + "/purchase/" + kind + "?token=" + user.AuthToken.AuthToken + "&lang=fr | Achat de crédits Paiement non effectué", screen);
                Assert.DoesNotContain("CreateNewObjetPage", Do("back", "== MainMenuPage"));
            }
            // Once paid, the buy page gives way to the creation page of the goal and type bought.
            Do("tap Expertiser un objet", "non effectué");
            // Plays the after-payment path by pushing CreateObjetAfterPayment with goal 3 and type
            // 0, which is the "Expertiser un objet" pair.
            OnMain(() => PageNavigationService.Instance.Push(PageNavigationService.NavigablePage.CreateObjetAfterPayment, 3, 0));
            Assert.Contains("== CreateNewObjetPage \"" + Loc.CNO_TitleExpertiser + "\"", Do(null));
            Assert.Contains("== MainMenuPage", Do("back"));
            // The second account still has zero of every kind: opening the buy and creation pages
            // neither adds nor spends a credit.
            var credits = Server(() => RestService.Instance.GetCredits());
            Assert.Equal(new int?[] { 0, 0, 0, 0 }, new[] { credits.RemainingSecuriserTransport, credits.RemainingExpertiserTransport, credits.RemainingExpertiser, credits.RemainingValoriser });
        }

        [Fact]
        public void CreateObjetNeedsANameAndTakesAScannedCode()
        {
            Start("\"expertiser\": 1, \"securiserTransport\": 1");
            Do("tap Expertiser un objet");
            // Valider with an empty name gives the no-name error alert and opens no page.
            Assert.Contains("dialog alert: \"" + Loc.Common_Error + "\" \"" + Loc.CNO_ObjetErrorNoName + "\"", Do("tap Valider"));
            Do("tap OK");
            Do("type NameEntry Vase Ming");
            Do("type DescriptionEditor Porcelaine bleue");
            var screen = Do("tap Valider", "== ViewObjetPage");
            Assert.Contains("label \"Vase Ming\"", screen);
            Assert.Contains("label \"Porcelaine bleue\"", screen);
            Do("back");

            Do("tap Sécuriser un transport");
            // The QR image opens a scan dialog; after a code is typed, Scan copies it into
            // NameEntry, so the scanned code becomes the objet's name.
            Assert.Contains("dialog scan: \"" + Loc.Transport_Scan_Top + "\"", Do("tap QRCodeImage"));
            Do("type code COLIS-4711");
            Assert.Contains("entry NameEntry = \"COLIS-4711\"", Do("tap Scan"));
            Assert.Contains("label \"COLIS-4711\"", Do("tap Valider", "== ViewObjetPage"));

            var stored = Server(() => RestService.Instance.GetAllObjets());
            // The server keeps both objets in creation order with their goal and type, and the
            // local Realm holds the same Ids in the same order.
            Assert.Equal(new[] { ("Vase Ming", 3, 0), ("COLIS-4711", 1, 2) }, stored.Select(o => (o.Name, o.Goal, o.Type)));
            Assert.Equal(stored.Select(o => o.Id), RealmService.Instance.GetAllObjets().Select(o => o.Id));
            // Creating the expertised objet spent its single expertiser credit.
            Assert.Equal(0, Server(() => RestService.Instance.GetCredits()).RemainingExpertiser);

            // The backend refuses an objet no credit is left for: nothing is kept, no page opens.
            MainThread.Post(() => ObjetSessionService.Instance.CreateObjet(new Objet { Name = "Commode", Type = 0, Goal = 3, Value = -1 }));
            Assert.Contains("dialog alert: \"" + Loc.Common_Error + "\" \"" + Loc.ObjetService_Creating_ErrorApi + "\"", Do(null, "dialog alert"));
            Assert.Contains("label \"COLIS-4711\"", Do("tap OK"));
            // After the refusal, the session's current objet has no server Id and the local store
            // still holds only the two earlier objets.
            Assert.Null(ObjetSessionService.Instance.CurrentObjet.Id);
            Assert.Equal(2, RealmService.Instance.GetAllObjets().Count);
        }

        [Fact]
        public void ObjetsListedByStatusAndOpened()
        {
            Start("\"expertiser\": 1, \"securiserTransport\": 1");
            // One expertised objet without photos and one transport objet with a single
            // before-packing photo.
            Create("Expertiser un objet", "Vase Ming");
            Do("back");
            Create("Sécuriser un transport", "Colis");
            AddPhotos(Shot(null, transport: TransportStatus.BEFORE_PACKING));
            Do("back");
            // Opened with no status, the list shows every objet.
            OnMain(() => ((MasterDetailPage)Application.Current.MainPage).Detail.Navigation.PushAsync(new ObjetList()));
            Assert.Contains("list listView: 2 items", Do(null));
            Do("back");

            var screen = Do("tap Mes objets");
            // The "Mes objets" list opens with three status tabs, the first selected (marked with
            // *).
            Assert.Contains("tabs [" + Loc.OL_Status_NotFinished + "]* [" + Loc.OL_Status_InReview + "] [" + Loc.OL_Status_Finished + "]", screen);
            Assert.Contains("list listView: 1 items\n    - Vase Ming", screen);
            Assert.Contains("list listView: 0 items", Do("tap " + Loc.OL_Status_InReview));
            // The transport objet with its single stage photo is listed under Finished and, once
            // opened, shows the secured status.
            Assert.Contains("list listView: 1 items\n    - Colis", Do("tap " + Loc.OL_Status_Finished));

            screen = Do("tap Colis");
            Assert.Contains("== ViewObjetPage", screen);
            Assert.Contains("label \"" + Loc.View_Status_Secured + "\"", screen);
            Do("back");
            Do("tap " + Loc.OL_Status_NotFinished);
            screen = Do("tap Vase Ming");
            // The expertised objet without photos is shown as not yet expertised, with its advice
            // label right after.
            Assert.Contains("label \"" + Loc.View_Status_NotExpertiseYet + "\"\n  label \"" + Loc.View_Advice_NotExpertiseYet + "\"", screen);
        }

        [Fact]
        public void RoomsListedAddedAndPickedForPictures()
        {
            Start("\"valoriser\": 1, \"ajouterPiece\": 1");
            var maison = Create("Valoriser un lieu", "Maison");
            Assert.Contains(Loc.Help_Valoriser_Text, Do("tap Aide", "== ValoriserSpecificHelpPage"));
            Assert.Contains("== ViewObjetPage", Do("tap OK", "== ViewObjetPage"));
            Do("wait 1");
            Do("tap Prendre des photos");
            Do("tap Ne plus afficher");
            var screen = Do("tap OK");
            Assert.Contains("== SelectRoomPage", screen);
            // A new Valoriser objet lists five rooms; the first reads "Pièce 1" with the create
            // label.
            Assert.Contains("list listView: 5 items\n    - Pièce 1 | " + Loc.OLT_RoomCreate, screen);

            // The single ajouterPiece credit adds a sixth room, which is also kept on the server.
            // The next tap, with no credit left, opens the purchase page for that kind instead.
            screen = Do("tap Ajouter une pièce", "Pièce 6");
            Assert.Contains("list listView: 6 items", screen);
            Assert.Equal(6, Server(() => RestService.Instance.GetObjet(maison)).Categories.Count);
            Do("wait 1");
            screen = Do("tap Ajouter une pièce", "== BuyCreditsPage");
            Assert.Contains("web Browser: " + server.Url + "/purchase/ajouterPiece?token=", screen);
            Assert.Contains("list listView: 6 items", Do("back", "== SelectRoomPage"));
            Do("wait 1");

            // Categories[1] is "Pièce 2". Tapping it sets the session's wanted category to that
            // room's Id before the picture page opens.
            var room = maison.Categories[1];
            Assert.Contains("== TakeRoomPicturePage", Do("tap Pièce 2"));
            Assert.Equal(room.Id, ObjetSessionService.Instance.CurrentCategoryWanted);
            Do("back");
            // North and east taken in room 2; its list entry then shows the incomplete label
            // formatted with 2.
            AddPhotos(Shot(PositionStatus.NORTH, room.Id), Shot(PositionStatus.EAST, room.Id));
            Assert.Contains("- Pièce 2 | " + string.Format(Loc.OLT_RoomIncomplete, 2), Do(null));
        }

        [Fact]
        public void DocumentsOfAnObjetListedAndOpened()
        {
            Start("\"expertiser\": 2");
            // The first objet's appraisal names a document link, and the second has none.
            foreach (var (name, link) in new[] { ("Vase Ming", "https://docs.service.example/rapport-vase.pdf"), ("Commode", null) })
            {
                var objet = Create("Expertiser un objet", name);
                AddPhotos(Shot(PositionStatus.FRONT), Shot(PositionStatus.BACK), Shot(PositionStatus.LEFT));
                // Send for expertise, then the server's test endpoint posts an appraisal, then a
                // refresh pulls it. Either way, the objet ends with one document.
                OnMain(() => ObjetSessionService.Instance.SendCurrentObjetToRalrimexForExpertise());
                server.Post("/test/objets/" + objet.Id + "/appraisal", "{\"value\": 150000, \"currency\": \"EUR\"" + (link != null ? ", \"fileName\": \"" + link + "\"" : "") + "}").EnsureSuccessStatusCode();
                OnMain(() => ObjetSessionService.Instance.RefreshObjetFromRalrimex());
                Assert.Equal(1, objet.DocumentsList.Count);
                Do("back");
            }

            Do("tap Mes objets");
            Do("tap " + Loc.OL_Status_Finished);
            Do("tap Vase Ming");
            var screen = Do("tap Voir les documents");
            Assert.Contains("== DocumentsListPage", screen);
            Assert.Contains("list listView: 1 items\n    - https://docs.service.example/rapport-vase.pdf", screen);
            Assert.Contains("act=android.intent.action.VIEW dat=https://docs.service.example/rapport-vase.pdf", Do("tap rapport-vase.pdf"));

            Do("back");
            Do("back");
            Do("tap Commode");
            Do("tap Voir les documents");
            // Without a fileName, the single document is listed under the server's /documents/
            // address, and tapping it gives the cannot-open alert.
            Assert.Contains("dialog alert: \"" + Loc.Common_Error + "\" \"" + Loc.DLP_ErrorCannotOpen + "\"", Do("tap " + server.Url + "/documents/"));
        }

        [Fact]
        public void ObjetSentForAppraisalThenAppraised()
        {
            Start("\"expertiser\": 1");
            var vase = Create("Expertiser un objet", "Vase Ming");
            // Three photos with only two different positions are not enough. Adding LEFT makes
            // three different positions, and the status turns to ready.
            var notEnough = "dialog alert: \"" + Loc.View_Alert_Expertise_NotEnoughPicturesTitle + "\"";
            Assert.Contains(notEnough, Do("tap Envoyer en expertise"));
            Do("tap OK");
            AddPhotos(Shot(PositionStatus.FRONT), Shot(PositionStatus.FRONT), Shot(PositionStatus.BACK));
            Assert.Contains(notEnough, Do("tap Envoyer en expertise"));
            Do("tap OK");
            AddPhotos(Shot(PositionStatus.LEFT));
            Assert.Contains("label \"" + Loc.View_Status_ExpertiseReady + "\"", Do(null));

            Assert.Contains("dialog confirm: \"" + Loc.View_ConfirmSendTitle + "\"", Do("tap Envoyer en expertise"));
            // Answering Non cancels the send: no photo was uploaded, so the first still has no Id.
            Assert.Contains("toast \"" + Loc.View_Toast_CanceledSend + "\"", Do("tap Non"));
            Assert.Null(vase.PhotosList[0].Id);
            Do("tap Envoyer en expertise");
            // Answering Oui uploads and marks the objet APPRAISING on the server. The test waits
            // for the toast, since the upload does not finish at once.
            var screen = Do("tap Oui", "toast");
            Assert.Contains("toast \"" + Loc.View_Toast_Sent + "\"", screen);
            Assert.Contains("label \"" + Loc.View_Status_ExpertiseInProgress + "\"", screen);
            Assert.Equal(Objet.ObjetStatus.APPRAISING, Server(() => RestService.Instance.GetObjet(vase)).Status);
            // Each uploaded photo's content on the server must equal the Base64 of the local JPEG.
            foreach (var photo in vase.PhotosList)
                Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(photo.ImageSourceFilePath)), (string)Newtonsoft.Json.Linq.JObject.Parse(Get("/test/photos/" + photo.Id))["content"]);
            Assert.Equal(0, UserSessionService.Instance.User.RemainingExpertiser);

            // An appraisal of 150000 EUR is shown as "1500EUR" in the label, while the objet's
            // Value keeps 150000.
            server.Post("/test/objets/" + vase.Id + "/appraisal", "{\"value\": 150000, \"currency\": \"EUR\"}").EnsureSuccessStatusCode();
            Do("tap Enregistrer");
            Do("tap Mes objets");
            Assert.Contains("- Vase Ming", Do("tap " + Loc.OL_Status_InReview));
            screen = Do("tap Vase Ming", "1500EUR");
            Assert.Contains("label \"" + string.Format(Loc.View_Status_ExpertiseValue, "1500EUR") + "\"", screen);
            vase = ObjetSessionService.Instance.CurrentObjet;
            Assert.Equal((Objet.ObjetStatus.APPRAISED, 150000, "EUR"), (vase.Status, vase.Value, vase.Currency));
        }

        [Fact]
        public void ObjetDeletedOnlyOnceConfirmed()
        {
            Start("\"expertiser\": 1");
            var vase = Create("Expertiser un objet", "Vase Ming");
            AddPhotos(Shot(PositionStatus.FRONT));
            // The photo's file path is kept so the test can check that deleting the objet also
            // removes the JPEG.
            var file = vase.PhotosList[0].ImageSourceFilePath;

            // Delete needs a confirmation. Non keeps the objet and stays on the page; Oui deletes
            // it and returns to the main menu.
            Assert.Contains("dialog confirm: \"" + Loc.View_Alert_DeleteTitle + "\"", Do("tap DeleteImage"));
            var screen = Do("tap Non");
            Assert.Contains("toast \"" + Loc.View_Toast_NotDeleted + "\"", screen);
            Assert.Contains("== ViewObjetPage", screen);
            Do("tap DeleteImage");
            screen = Do("tap Oui");
            Assert.Contains("toast \"" + Loc.View_Toast_Deleted + "\"", screen);
            Assert.Contains("== MainMenuPage", screen);

            Assert.Empty(RealmService.Instance.GetAllObjets());
            Assert.False(File.Exists(file));
            Assert.Contains("list listView: 0 items", Do("tap Mes objets"));
        }

        [Fact]
        public void ObjetsKeptAfterTheAppIsStoppedAndStartedAgain()
        {
            Start("\"expertiser\": 1");
            Create("Expertiser un objet", "Vase Ming");
            AddPhotos(Shot(PositionStatus.FRONT), Shot(PositionStatus.BACK));
            Do("back");
            // A second back from the main menu closes the app.
            Assert.Contains("(the app is closed)", Do("back"));

            // Restarting with the same data and email: the session and the objet come back from
            // the Realm file. The login entry on the launch screen is filled with that email.
            Assert.Contains("== MainMenuPage", Start(null, keepData: true, email: user.Email));
            Assert.Contains("entry tbLogin = \"" + user.Email + "\"", started);
            Do("tap Mes objets");
            Assert.Contains("label \"" + Loc.View_Photos + " (2/6)\"", Do("tap Vase Ming"));
            // Both photos come back in the order they were added.
            Assert.Equal(new[] { PositionStatus.FRONT, PositionStatus.BACK }, ObjetSessionService.Instance.CurrentObjet.PhotosList.Select(p => p.Position));
        }

        /// <summary>
        /// Puts an objet of the given type and photos into the singleton session through the
        /// CurrentObjet property's setter, with no app or page involved.
        /// </summary>
        private static ObjetSessionService With(int type, params Photo[] photos)
        {
            var objet = new Objet { Type = type };
            foreach (var photo in photos)
                objet.PhotosList.Add(photo);
            // Set by reflection, so this also works when the setter is not public.
            typeof(ObjetSessionService).GetProperty("CurrentObjet").SetValue(ObjetSessionService.Instance, objet);
            return ObjetSessionService.Instance;
        }

        private static Photo[] Shots(int count, string position = PositionStatus.FRONT, int? room = null)
        {
            // count photos with the same position and room.
            return Enumerable.Range(0, count).Select(i => Shot(position, room)).ToArray();
        }

        private static ObjetSessionService WithRooms(int rooms, params Photo[] photos)
        {
            // A MEUBLES objet with rooms whose Ids run from 1 to the given count.
            var session = With(Objet.ObjetType.MEUBLES, photos);
            for (int i = 1; i <= rooms; i++)
                session.CurrentObjet.Categories.Add(new Category { Id = i, Name = "Pièce " + i });
            return session;
        }

        [Fact]
        public void CanTakePhotosUpToTheLimitOfTheObjetType()
        {
            // With no current objet, CanTakePhotos throws ArgumentNullException instead of
            // returning false.
            var none = With(0);
            none.CloseObjet();
            Assert.Throws<ArgumentNullException>(() => none.CanTakePhotos());
            // Faces of an expertised objet: documents are counted apart.
            Assert.True(With(Objet.ObjetType.CLASSIC, Shots(5).Concat(Shots(3, PositionStatus.DOC)).ToArray()).CanTakePhotos());
            // Six faces are the limit: at six, no more are allowed.
            Assert.False(With(Objet.ObjetType.CLASSIC, Shots(6)).CanTakePhotos());
            // Four a room, and none without rooms.
            Assert.False(WithRooms(0).CanTakePhotos());
            // Two rooms allow eight pictures over the whole objet, here all in room 1: seven leave
            // one more, eight reach the limit.
            Assert.True(WithRooms(2, Shots(7, PositionStatus.NORTH, 1)).CanTakePhotos());
            Assert.False(WithRooms(2, Shots(8, PositionStatus.NORTH, 1)).CanTakePhotos());
            // Transport stages.
            Assert.True(With(Objet.ObjetType.TRANSPORT, Shots(4, null)).CanTakePhotos());
            Assert.False(With(Objet.ObjetType.TRANSPORT, Shots(5, null)).CanTakePhotos());
            // A type outside the known ones never allows photos.
            Assert.False(With(5).CanTakePhotos());
        }

        [Fact]
        public void RoomPicturesLeftAreTheFourSidesNotYetTakenInThatRoom()
        {
            var all = new[] { PositionStatus.NORTH, PositionStatus.SOUTH, PositionStatus.WEST, PositionStatus.EAST };
            // With no pictures, every side is left, in the order north, south, west, east.
            Assert.Equal(all, WithRooms(2).RemainingPictureForRoom(1));
            var session = WithRooms(2, Shot(PositionStatus.NORTH, 1), Shot(PositionStatus.NORTH, 1), Shot(PositionStatus.EAST, 1), Shot(PositionStatus.SOUTH, 2));
            // Two north shots count as one side, and room 2's south shot does not count for room
            // 1, so south and west remain.
            Assert.Equal(new[] { PositionStatus.SOUTH, PositionStatus.WEST }, session.RemainingPictureForRoom(1));
            Assert.True(session.CanTakeRoomPictures(1));
            // All four sides taken means that room can take no more.
            Assert.False(WithRooms(1, all.Select(p => Shot(p, 1)).ToArray()).CanTakeRoomPictures(1));

            session.CloseObjet();
            // With no current objet, the remaining sides are null, while CanTakeRoomPictures
            // throws.
            Assert.Null(session.RemainingPictureForRoom(1));
            Assert.Throws<ArgumentNullException>(() => session.CanTakeRoomPictures(1));
        }

        [Fact]
        public void ReadyToSendOnceEachSetIsComplete()
        {
            // Three different positions (a document counts as one) for an expertised objet.
            Assert.True(With(Objet.ObjetType.CLASSIC, Shot(PositionStatus.FRONT), Shot(PositionStatus.FRONT), Shot(PositionStatus.BACK), Shot(PositionStatus.DOC)).ReadyToSend());
            Assert.False(With(Objet.ObjetType.CLASSIC, Shot(PositionStatus.FRONT), Shot(PositionStatus.FRONT), Shot(PositionStatus.BACK)).ReadyToSend());
            // Each room started has its four sides; a room not started does not hold the objet back.
            var sides = new[] { PositionStatus.NORTH, PositionStatus.SOUTH, PositionStatus.WEST, PositionStatus.EAST };
            Assert.True(WithRooms(2, sides.Select(p => Shot(p, 1)).ToArray()).ReadyToSend());
            // Room 2 started with only two sides holds the objet back, even though room 1 is
            // complete.
            Assert.False(WithRooms(2, sides.Select(p => Shot(p, 1)).Concat(new[] { Shot(PositionStatus.NORTH, 2), Shot(PositionStatus.SOUTH, 2) }).ToArray()).ReadyToSend());
            // With no rooms at all, nothing is missing, so the objet is ready.
            Assert.True(WithRooms(0).ReadyToSend());
            // Three different transport stages.
            Assert.True(With(Objet.ObjetType.TRANSPORT, Shot(null, transport: TransportStatus.BEFORE_PACKING), Shot(null, transport: TransportStatus.AFTER_PACKING), Shot(null, transport: TransportStatus.MISC_TRANSPORT)).ReadyToSend());
            // Two before-packing shots and one after-packing make only two different stages.
            Assert.False(With(Objet.ObjetType.TRANSPORT, Shot(null, transport: TransportStatus.BEFORE_PACKING), Shot(null, transport: TransportStatus.BEFORE_PACKING), Shot(null, transport: TransportStatus.AFTER_PACKING)).ReadyToSend());
            // An unknown type is never ready, whatever its photos.
            Assert.False(With(5, Shots(6)).ReadyToSend());
        }
    }
}
