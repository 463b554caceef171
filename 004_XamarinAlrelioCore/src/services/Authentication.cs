/*
 * Signs users in and registers them through RestApi, stretching passwords with PBKDF2 salted by
 * the email. Login hashes the password only when secure is 1, while registration always hashes it.
 * authenticateAndSave awaits authenticate first, because the directories and settings it writes
 * need credentials.profileIdx.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using XamarinAlrelioCore.crypto;
using XamarinAlrelioCore.models;
using XamarinAlrelioCore.representations;
using XamarinAlrelioCore.utils;
using Xamarin.Forms;
using XamarinAlrelioCore.signer;

namespace XamarinAlrelioCore.services
{
    public class Authentication
    {
        public async Task<Credentials> authenticate(String email, String pwd, int secure)
        {
            String password = pwd;
            // With any other secure value, the raw password goes into the request unchanged.
            if(secure.Equals(1))
            {
                // The salt is the email's UTF-8 bytes, so the same password gives different
                // digests for different emails, or for different letter case of the same email; a
                // null email throws here.
                byte[] salt = Encoding.GetEncoding("UTF-8").GetBytes(email.ToCharArray());
                password = new PBKDF2().digestHex(KEY_LEN, Encoding.UTF8.GetBytes(pwd), salt, ITERATIONS);
            }

            return await RestApi.GetInstance().authenticate(new AuthenticationRequest(email, password, secure));
        }

        public async Task<Credentials> authenticateAndSave(String email, String pwd, int secure)
        {
            Credentials credentials = await authenticate(email, pwd, secure);
            DependencyService.Get<IFilesystem>().createBaseDirectories();
            DependencyService.Get<IFilesystem>().createUserDirectory(credentials.profileIdx);
            // The local database key is SHA-512 of the raw pwd, not of the PBKDF2 digest, so it
            // does not depend on secure.
            Helpers.Settings.ActiveAccountDBKey = KHash.Byte2Hex(KHash.Sha512(Utils.GetBytes(pwd)));
            Helpers.Settings.ActiveAccount = credentials.profileIdx;
            Helpers.Settings.AlreadyLoggedIn = "true";
            return credentials;
        }

        public async Task<bool> register(String firstName, String lastName, String email, String pwd, int secure, String lang, String app, bool subscribeToNewsletter)
        {   
            byte[] salt = Encoding.GetEncoding("UTF-8").GetBytes(email.ToCharArray());
            // Unlike authenticate, this always hashes; secure is only passed along in the request.
            String password = new PBKDF2().digestHex(KEY_LEN, Encoding.UTF8.GetBytes(pwd), salt, ITERATIONS);

            return await RestApi.GetInstance().register(new RegisterUserRequest(firstName, lastName, email, password, secure, lang, app, subscribeToNewsletter));
        }

        /// <summary>
        /// Number of iterations for PBKDF2
        /// </summary>
        private static int ITERATIONS = 1000;

        /// <summary>
        /// Derived key length
        /// </summary>
        private static int KEY_LEN = 64;

    }
}
