/*
 * Runs the XamarinAlrelioCore client services (Authentication, RestApi, OrangeService,
 * FileService) against the server that ServerFixture runs. The RestApi instance from GetInstance
 * carries the version and token that its calls send. Most tests first create a fresh account
 * through NewAccount, which registers it, seeds its credits through the server's /test/credits
 * endpoint and signs in. NewAccount then stores the token on that instance, so later rest calls
 * act as the new user. Tests that assign rest.token themselves switch the acting user partway
 * through. Two tests call AndroidTests.StartApp first, because they use services that depend on
 * the started app, such as DependencyService's IFilesystem and the device platform of the
 * products.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using XamarinAlrelioCore.crypto;
using XamarinAlrelioCore.exceptions;
using XamarinAlrelioCore.models;
using XamarinAlrelioCore.representations;
using XamarinAlrelioCore.services;
using Xamarin.Forms;
using Xunit;

namespace GarroVia.Tests
{
    /// <summary>
    /// The "Server" collection hands every test the same ServerFixture through the constructor. The
    /// assembly-wide CollectionBehavior in AndroidTests.cs turns off parallel runs, so these tests
    /// never overlap with the Android ones.
    /// </summary>
    [Collection("Server")]
    public class ClientsTests
    {
        private readonly ServerFixture server;
        /// <summary>
        /// Fields set on this instance by one test stay there for the next one if GetInstance hands
        /// back a shared object. For that reason the constructor resets version, and NewAccount
        /// resets token.
        /// </summary>
        private readonly RestApi rest = RestApi.GetInstance();

        public ClientsTests(ServerFixture server)
        {
            this.server = server;
            // TokenCallsMapUnknownTokenAndOldVersion sets version to "0.9", which makes the server
            // answer OldApp. Resetting it here keeps that value from leaking into the next test.
            rest.version = "1.0.0";
        }

        /// <summary>Registers a new account, adds the given credits (JSON members) and signs in with it.</summary>
        private async Task<Credentials> NewAccount(string credits = "", int secure = 1)
        {
            // A random 32-hex-digit local part gives each call an unused email. register returns
            // false for an email that is already taken.
            string email = Guid.NewGuid().ToString("N") + "@example.org";
            Assert.True(await new Authentication().register("Ann", "Lee", email, "pass word", secure, "FR", "test", false));
            // credits is pasted in as extra JSON members after the email, so it must start with a
            // comma. For example, ",\"timestamp\":1" gives {"email":"…","timestamp":1}, while the
            // default "" seeds nothing beyond the email.
            server.Post("/test/credits", "{\"email\":\"" + email + "\"" + credits + "}");
            var credentials = await new Authentication().authenticate(email, "pass word", secure);
            // Once the token is stored here, every following rest call in the test runs as this
            // account, until a test stores another token.
            rest.token = credentials.token;
            return credentials;
        }

        private static async Task<KXException.KXExceptionCode> Fails(Func<Task> call)
        {
            // ThrowsAsync fails the test when no KXException is thrown or a different type is
            // thrown, so callers compare only the mapped error code.
            return (await Assert.ThrowsAsync<KXException>(call)).Code;
        }

        [Fact]
        public async Task RegisterRefusesATakenEmailAndAuthenticateChecksThePassword()
        {
            var ann = await NewAccount();
            Assert.Equal("Ann", ann.firstName);
            Assert.NotNull(ann.token);
            // A taken email makes register return false rather than throw, even with different
            // names and a different password.
            Assert.False(await new Authentication().register("Bob", "Lee", ann.email, "other", 1, "FR", "test", false));
            Assert.Equal(KXException.KXExceptionCode.BadUsernameOrPassword, await Fails(() => new Authentication().authenticate(ann.email, "wrong", 1)));
        }

        [Fact]
        public async Task AuthenticateAndSaveMakesTheProfileFoldersAndActiveAccount()
        {
            // The app is started, with permissions denied, before
            // DependencyService.Get<IFilesystem> is called below.
            AndroidTests.StartApp(false);
            var ann = await NewAccount();
            var saved = await new Authentication().authenticateAndSave(ann.email, "pass word", 1);
            var filesystem = DependencyService.Get<IFilesystem>();
            Assert.True(Directory.Exists(filesystem.getDBFolder()));
            Assert.True(Directory.Exists(filesystem.getUserFolder(ann.profileIdx)));
            // After authenticateAndSave, the ActiveAccount setting holds the saved account's
            // profile idx.
            Assert.Equal(ann.profileIdx, XamarinAlrelioCore.Helpers.Settings.ActiveAccount);
        }

        [Fact]
        public async Task AccountOfSecureLevelZeroRequiresTheLowerLevel()
        {
            var ann = await NewAccount(secure: 0);
            // The account was registered at security level 0. Signing in at level 1 is refused
            // with RequireLowerSecurityLevel and not with a password error.
            Assert.Equal(KXException.KXExceptionCode.RequireLowerSecurityLevel, await Fails(() => new Authentication().authenticate(ann.email, "pass word", 1)));
        }

        [Fact]
        public async Task UsersAreFoundOnlineAndResetByEmail()
        {
            var ann = await NewAccount();
            Assert.Equal(ann.email, (await rest.GetUser(ann.profileIdx)).email);
            // An unknown idx gives null instead of throwing.
            Assert.Null(await rest.GetUser("unknown"));
            // The search term is the first 12 of the 32 hex digits in the email, so the match is
            // partial.
            Assert.Contains(await rest.FindUsers(ann.email.Substring(0, 12)), u => u.idx == ann.profileIdx);
            // Of the two ids, only the signed-in account comes back; "unknown" is dropped and
            // causes no error.
            Assert.Equal(new List<string> { ann.profileIdx }, await rest.GetUserOnline(new List<string> { ann.profileIdx, "unknown" }));
            Assert.True(await rest.ResetPassword(ann.email));
            // An unknown email makes ResetPassword return false.
            Assert.False(await rest.ResetPassword("nobody@example.org"));
        }

        [Fact]
        public async Task NotificationsReachTheirRecipientsOnly()
        {
            var bob = await NewAccount();
            var ann = await NewAccount();
            var verify = NotificationRequest.CreateVerify("topic-1", "photo.jpg", ann.profileIdx, new List<string> { bob.profileIdx }, 1000);
            Assert.True(await rest.PushNotifications(new List<NotificationRequest> { verify }));
            // A single unknown recipient makes the whole push return false.
            verify.recipientIds = new List<string> { "unknown" };
            Assert.False(await rest.PushNotifications(new List<NotificationRequest> { verify }));
            // The sender finds nothing addressed to itself.
            Assert.Empty(await rest.GetNotifications(ann.profileIdx, new GetNotificationRequest("phone", 0)));

            // From here on, the calls run with bob's token.
            rest.token = bob.token;
            var note = Assert.Single(await rest.GetNotifications(bob.profileIdx, new GetNotificationRequest("phone", 0)));
            Assert.Equal(ann.profileIdx, note.user);
            Assert.Equal("VERIFIED", note.note.kind);
            Assert.Equal("topic-1", note.note.topic);
            Assert.Empty(note.note.participants);
            Assert.Empty(new Topic().references);
            Assert.Empty(await rest.GetNotifications(bob.profileIdx, new GetNotificationRequest("phone", 1000)));
            // Here the token is bob's but the profile is ann's. This mismatch gives null, not an
            // empty list.
            Assert.Null(await rest.GetNotifications(ann.profileIdx, new GetNotificationRequest("phone", 0)));
        }

        [Fact]
        public async Task MachinesAreTheOnesThatFetchedNotifications()
        {
            var ann = await NewAccount();
            Assert.Empty(await rest.GetMachines());
            // Fetching notifications with a machine id is what registers that machine for the
            // account.
            await rest.GetNotifications(ann.profileIdx, new GetNotificationRequest("phone-1", 0));
            var machine = Assert.Single(await rest.GetMachines());
            Assert.Equal("phone-1", machine.id);
            var last = await rest.GetLastAccess(ann.profileIdx, "phone-1");
            Assert.Equal(machine.lastAccess, last.lastAccess);
            // A toJson/fromJson round trip keeps lastAccess unchanged.
            Assert.Equal(last.lastAccess, AbstractJson.fromJson<LastAccessResponse>(last.toJson()).lastAccess);
            // A machine id that never fetched anything gives null.
            Assert.Null(await rest.GetLastAccess(ann.profileIdx, "phone-2"));
        }

        [Fact]
        public async Task TimestampsUseACreditAndCancelOnlyUntilAnchored()
        {
            var ann = await NewAccount();
            string idx = "topic-" + ann.profileIdx;
            // With no timestamp credit, Timestamp returns null.
            Assert.Null(await rest.Timestamp(new TimestampRequest(idx, null)));
            server.Post("/test/credits", "{\"email\":\"" + ann.email + "\",\"timestamp\":1}");

            var stamp = await rest.Timestamp(new TimestampRequest(idx, null));
            Assert.Equal(idx, stamp.topicIdx);
            // A stamp that has not yet been anchored has no transactionId.
            Assert.Null(stamp.transactionId);
            Assert.Equal("0", (await rest.RemainingCredits()).timestamp);
            Assert.True(await rest.CancelTimestamp(new CancelTimestamp { topicIdx = idx }));
            Assert.Equal("1", (await rest.RemainingCredits()).timestamp);
            Assert.Null(await rest.TimestampInfo(idx));

            await rest.Timestamp(new TimestampRequest(idx, null));
            // The /test/anchor call anchors pending stamps. TimestampInfo then carries a download
            // URL and a transaction id, and cancelling is refused from then on.
            server.Post("/test/anchor", "{}");
            var info = await rest.TimestampInfo(idx);
            Assert.NotNull(info.downloadUrl);
            Assert.NotNull(info.transactionId);
            Assert.False(await rest.CancelTimestamp(new CancelTimestamp { topicIdx = idx }));
        }

        [Fact]
        public async Task TokenCallsMapUnknownTokenAndOldVersion()
        {
            var ann = await NewAccount();
            rest.token = "expired";
            // The server rejects an unknown token, and the client maps that rejection to
            // NotAuthorized.
            Assert.Equal(KXException.KXExceptionCode.NotAuthorized, await Fails(() => rest.RemainingCredits()));
            rest.token = ann.token;
            rest.version = "0.9";
            // A version below the accepted one maps to OldApp. The constructor puts back "1.0.0"
            // for the next test.
            Assert.Equal(KXException.KXExceptionCode.OldApp, await Fails(() => rest.GetMachines()));
        }

        [Fact]
        public async Task ProductsOfACategoryForTheDevicePlatform()
        {
            AndroidTests.StartApp(false);
            await NewAccount();
            var stamps = await rest.GetIAPProducts("TIMESTAMP");
            Assert.NotEmpty(stamps);
            // Each product in the category grants timestamp credits and has an id starting with
            // "android.", which is the platform of the started app.
            Assert.All(stamps, p => Assert.True(p.Credits.Timestamp > 0 && p.ProductId.StartsWith("android.")));
            // Leaving out the category returns more products than TIMESTAMP alone.
            Assert.True((await rest.GetIAPProducts()).Count > stamps.Count);
        }

        [Fact]
        public async Task OrangeSignInCloudAndRefresh()
        {
            var orange = OrangeService.GetInstance();
            string email = Guid.NewGuid().ToString("N") + "@orange.example";
            string location;
            // Redirects are not followed, so the Location header of the authorize answer can be
            // read and handed to DoAuthenticate.
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["email"] = email, ["password"] = "secret", ["state"] = "PhotoProofOrange_ANDROID", ["redirect_uri"] = orange.RedirectUrl()
                });
                location = (await client.PostAsync(server.Url + "/openidconnect/fr/v1/authorize", form)).Headers.Location.ToString();
            }
            // DoAuthenticate also stores the returned alrelio_token on RestApi, as the next
            // assertion checks.
            var token = await orange.DoAuthenticate(location);
            Assert.Equal(email, token.email);
            Assert.Equal(token.alrelio_token, rest.token);
            // Using the same redirect a second time gives null.
            Assert.Null(await orange.DoAuthenticate(location));
            Assert.Equal(email, (await orange.GetUserInfo()).email);

            ulong free = (await orange.GetCloudSpace()).freespace;
            var uploaded = await orange.UploadPhoto("photo.jpg", new MemoryStream(new byte[1000]));
            // Uploading 1000 bytes lowers freespace by exactly 1000. Because the value is a ulong,
            // this check assumes at least 1000 bytes were free.
            Assert.Equal(free - 1000, (await orange.GetCloudSpace()).freespace);
            Assert.Contains((await orange.GetRootFolderInfo()).files, f => f.id == uploaded.fileId);
            // The new account's root folder holds nothing but this upload.
            Assert.Single((await orange.GetFolderInfo("root")).files);
            Assert.Null(await orange.GetFolderInfo("unknown"));
            Assert.Equal(1000, (await orange.GetFileInfo(uploaded.fileId)).size);

            string oldAccess = token.access_token;
            bool refreshed = false, failed = false;
            EventHandler<EventArgs> onRefreshed = (s, e) => refreshed = true, onFailed = (s, e) => failed = true;
            orange.TokenRefreshed += onRefreshed;
            orange.UploadFailed += onFailed;
            // RefreshToken raises TokenRefreshed, returns a new access token and stores the new
            // alrelio_token on RestApi. RemainingCredits then works with that stored token.
            var renewed = await orange.RefreshToken();
            Assert.True(refreshed);
            Assert.NotEqual(oldAccess, renewed.access_token);
            Assert.Equal(renewed.alrelio_token, rest.token);
            Assert.NotNull(await rest.RemainingCredits());

            // Putting back the old access token makes the upload return null and raise
            // UploadFailed, and CheckOrangeCloud reports false.
            orange.SetToken(new OrangeAccessToken { access_token = oldAccess, alrelio_token = rest.token });
            Assert.Null(await orange.UploadPhoto("late.jpg", new MemoryStream(new byte[10])));
            Assert.True(failed);
            Assert.False(await orange.CheckOrangeCloud());
            // The handlers are removed so that later tests using the GetInstance object do not
            // call these closures.
            orange.TokenRefreshed -= onRefreshed;
            orange.UploadFailed -= onFailed;
        }

        [Fact]
        public async Task CipherFileGivesTheKeyToAcceptedUsersMachinesOnly()
        {
            // Keys makes an ECDH pair with freshly generated keys.
            ECDH Keys() { var k = new ECDH(); k.GenerateKeys(); return k; }
            ECDH mine = Keys(), theirs = Keys();
            // Every Machine holds the same own pair, mine, and differs only in the contact's
            // public key. Only ann's first machine pairs with theirs, so only that entry is opened
            // below.
            Machine Device(ECDH contact) => new Machine { myPrivateKey = mine.ExportPrivateKey(), myPublicKey = mine.ExportPublicKey(), contactPublicKey = contact.ExportPublicKey() };
            var ann = new User { email = "ann@example.org", state = User.State.ACCEPTED.ToString() };
            ann.machines.Add(Device(theirs));
            ann.machines.Add(Device(Keys()));
            // bob is in the REQUEST state, so he gets no entry. The count of 2 read at offset 215
            // matches ann's two machines.
            var bob = new User { email = "bob@example.org", state = User.State.REQUEST.ToString() };
            bob.machines.Add(Device(Keys()));
            byte[] content = Encoding.UTF8.GetBytes("the photo's bytes");
            var output = new MemoryStream();

            await FileService.GetInstance().CipherFile("photo.jpg", new MemoryStream(content), output, new List<User> { ann, bob });

            byte[] f = output.ToArray();
            // The test reads the output as follows: a 4-byte header, "KEX" at 208, a name offset
            // (relative to 208) at 211, the entry count at 215, the first entry's length at 219,
            // and the first entry itself from 223.
            Assert.Equal("KX14", Encoding.Latin1.GetString(f, 0, 4));
            Assert.Equal("KEX", Encoding.Latin1.GetString(f, 208, 3));
            Assert.Equal(2, BitConverter.ToInt32(f, 215));
            byte[] entry = f.Skip(223).Take(BitConverter.ToInt32(f, 219)).ToArray();
            // The receiver's private key with the sender's public key gives the same secret the
            // sender used.
            byte[] secret = ECDH.ComputeSecret(theirs.ExportPrivateKey(), mine.ExportPublicKey());
            // The entry is opened in two layers, first with the shared secret and then with a key
            // made from ann's email. Bytes 16 to 79 of the result are the rs that FromRS turns
            // into the file key.
            byte[] rs = AES256.FromSource(Encoding.Latin1.GetBytes(ann.email)).Decipher(AES256.FromSource(secret).Decipher(entry)).Skip(16).Take(64).ToArray();
            int name = 208 + BitConverter.ToInt32(f, 211), nameLength = BitConverter.ToInt32(f, name);
            Assert.Equal("photo.jpg", Encoding.Latin1.GetString(AES256.FromRS(rs).Decipher(f.Skip(name + 4).Take(nameLength).ToArray())));
            var plain = new MemoryStream();
            // Everything after the name is the ciphered content. Deciphering it with the same rs
            // gives back the original bytes.
            await AES256.FromRS(rs).Decipher(new MemoryStream(f, name + 4 + nameLength, f.Length - name - 4 - nameLength), plain);
            Assert.Equal(content, plain.ToArray());
        }

        [Fact]
        public async Task UploadFileToUrlPutsThePresignedSizeOnly()
        {
            await NewAccount();
            var files = FileService.GetInstance();
            // The data is 5000 bytes whose values run 0 to 255 and then wrap, because the cast to
            // byte keeps only the low 8 bits.
            byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            Assert.True(await files.UploadFileToUrl(new MemoryStream(data)));

            var presigned = await rest.GetPresignedUrl(data.Length);
            // A URL presigned for 5000 bytes refuses a 10-byte body, and the same URL still
            // accepts the right size afterwards.
            Assert.False(await files.UploadFileToUrl(new MemoryStream(new byte[10]), presigned.url));
            Assert.True(await files.UploadFileToUrl(new MemoryStream(data), presigned.url));
            Assert.True(await rest.MakePublicDocument(new PublicDocumentRequest(presigned.key, data.Length, presigned.expiredTime)));
            var back = new MemoryStream();
            // Once the document is made public, its key under /upload/ returns the uploaded bytes.
            await files.DownloadFileFromUrl(back, server.Url + "/upload/" + presigned.key);
            Assert.Equal(data, back.ToArray());
        }
    }
}
