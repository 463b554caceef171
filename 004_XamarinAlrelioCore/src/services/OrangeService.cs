/*
 * Wraps a remote cloud and profile HTTP API behind one shared instance. Callers first obtain an
 * access token through DoAuthenticate or SetToken; after that, each query builds a fresh
 * HttpClient carrying the token as a Bearer header and deserializes the JSON reply with Json.NET.
 * The token object is shared state, and its alrelio_token is copied into the RestApi instance
 * whenever it changes, so both services use the same backend credential. The cloud data calls
 * return null when no token is set or the response status is not a success, and token refresh goes
 * through RestApi rather than to the cloud host. Two events tell listeners when a refresh
 * succeeded or an upload was rejected.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json;
using XamarinAlrelioCore.representations;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Net;
using Xamarin.Forms;
using System.IO;

namespace XamarinAlrelioCore.services
{
    public class OrangeService
    {
        /// <summary>
        /// Null until DoAuthenticate or SetToken runs; the cloud query methods check it and return
        /// null, but InitOrangeClient and InitAlrelioClient dereference it without a check.
        /// </summary>
        private OrangeAccessToken token;
        private static OrangeService instance;
        private RestApi rest;

        public EventHandler<EventArgs> TokenRefreshed;
		public EventHandler<EventArgs> UploadFailed;

        /// <summary>
        /// Creates the instance on the first call and returns that same object afterwards, so every
        /// caller shares one token.
        /// </summary>
        public static OrangeService GetInstance()
        {
            if (instance == null)
            {
                instance = new OrangeService();
            }
            return instance;
        }

        /// <summary>
        /// When this environment variable is unset, each URI below falls back to its own hard-coded
        /// host; the upload URI's default host differs from the others.
        /// </summary>
        private static readonly string ORANGE_API = Environment.GetEnvironmentVariable("ORANGE_API_URL");
        private static readonly string USERINFO_URI = (ORANGE_API ?? "https://api.orange.com") + "/orangeprofile/fr/v1/userinfo/";
        private static readonly string CLOUDSPACE_URI = (ORANGE_API ?? "https://api.orange.com") + "/cloud/v1/freespace";
        private static readonly string CLOUDUPLOAD_URI = (ORANGE_API ?? "https://cloudapi.orange.com") + "/cloud/v1/files/content?name={0}";
		private static readonly string ROOT_FOLDERS_URI = (ORANGE_API ?? "https://api.orange.com") + "/cloud/v1/folders";
		private static readonly string FOLDERS_URI = (ORANGE_API ?? "https://api.orange.com") + "/cloud/v1/folders/{0}";
		private static readonly string FILES_URI = (ORANGE_API ?? "https://api.orange.com") + "/cloud/v1/files/{0}";
		/// <summary>
		/// BuildAuthenticationURL fills the placeholders in order: scope, client id, state,
		/// redirect URL, prompt.
		/// </summary>
		private static readonly string AUTHENTICATION_URI = (ORANGE_API ?? "https://api.orange.com") + "/openidconnect/fr/v1/authorize?scope={0}&response_type=code&client_id={1}&state={2}&redirect_uri={3}&display=popup&prompt={4}";
        private String REFRESH_URI = RestApi.BASE+"/rest/authenticate/orange/token";

        private String SCOPE = "openid cloud orange_profile";
        private String CLIENT_ID = "YOUR_CLIENT_ID";
        /// <summary>
        /// The {0} receives the upper-cased runtime platform, so on Android the state becomes
        /// PhotoProofOrange_ANDROID.
        /// </summary>
        private String STATE = "PhotoProofOrange_{0}";
        private String REDIRECT_URL = RestApi.BASE+"/rest/authenticate/orange";
        private String PROMPT = "login";

        private OrangeService()
        {
            this.rest = RestApi.GetInstance();
        }

        private HttpClient InitClient()
        {
            var client = new HttpClient();
            // These headers are common to every request; the two methods below add the
            // authorization header on top.
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
            client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "Xamarin");
            return client;
        }

        public HttpClient InitOrangeClient()
        {
            var client = InitClient();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.access_token);
            return client;
        }

        public HttpClient InitAlrelioClient()
        {
            var client = InitClient();
            // TryAddWithoutValidation sends the raw token string as the whole header value, with
            // no scheme prefix, unlike the Bearer header above.
            client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", this.token.alrelio_token);
            return client;
        }

        public String RedirectUrl()
        {
            return REDIRECT_URL;
        }

        /// <summary>
        /// Also hands the backend token to RestApi so its requests authenticate with the same
        /// session.
        /// </summary>
        public void SetToken(OrangeAccessToken token)
        {
            this.token = token;
            this.rest.token = token.alrelio_token;
        }

        public string BuildAuthenticationURL(bool isPrompt)
        {
            string state = String.Format(STATE, Device.RuntimePlatform.ToUpperInvariant());
            // When isPrompt is false, the prompt argument is null, which String.Format renders as
            // empty, so the URL ends with "prompt=" and no value.
            return String.Format(AUTHENTICATION_URI, WebUtility.UrlEncode(SCOPE), CLIENT_ID, state, WebUtility.UrlEncode(REDIRECT_URL), (isPrompt ? WebUtility.UrlEncode(PROMPT) : null));
        }

        /// <summary>
        /// Sends an unauthenticated GET to the given url and, on success, reads the body as token
        /// JSON, stores it and passes its backend token to RestApi; on a non-success status it
        /// returns null and leaves the previous token in place.
        /// </summary>
        public async Task<OrangeAccessToken> DoAuthenticate(string url)
        {
            HttpResponseMessage response;
            response = await InitClient().GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                token = JsonConvert.DeserializeObject<OrangeAccessToken>(await response.Content.ReadAsStringAsync());
                rest.token = token.alrelio_token;
                return token;
            }
            return null;
        }

        public async Task<OrangeUserInfo> GetUserInfo()
        {
            if (token == null)
            {
                return null;
            }
            var response = await InitOrangeClient().GetAsync(USERINFO_URI);
			if (response.IsSuccessStatusCode)
			{
				return JsonConvert.DeserializeObject <OrangeUserInfo>(await response.Content.ReadAsStringAsync());
			}
            return null;
        }

        public async Task<Boolean> CheckOrangeCloud()
        {
            // Uses the free-space query as a probe: false when no token is set, the request fails,
            // or the body deserializes to null.
            if (await GetInstance().GetCloudSpace() == null)
            {
                return false;
            }
            return true;
        }

        public async Task<OrangeCloudSpace> GetCloudSpace()
        {
            if (token == null)
            {
                return null;
            }
            var response = await InitOrangeClient().GetAsync(CLOUDSPACE_URI);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject <OrangeCloudSpace>(await response.Content.ReadAsStringAsync());
            }
            return null;
        }

		public async Task<OrangeUploadedFileObject> UploadPhoto(string name, Stream fileStream)
		{
            if (token == null)
            {
                return null;
            }
			var client = InitOrangeClient();
			// The name is percent-encoded before it is placed in the query string, so "a b.jpg"
			// becomes "a%20b.jpg" and an ampersand cannot start a new parameter.
			var url = String.Format(CLOUDUPLOAD_URI, Uri.EscapeDataString(name));
			var content = new StreamContent(fileStream);
			// The content type is sent as JPEG whatever the stream actually holds.
			content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
			HttpResponseMessage response = null;
			try {
				response = await client.PostAsync(url, content);
			}
			catch (HttpRequestException e)
			{
				// Transport failures from HttpClient are rewrapped as a WebException with
				// SendFailure status and the original kept as the inner exception, so callers
				// catch one exception type for network errors.
				throw new WebException(e.Message, e, WebExceptionStatus.SendFailure, null);
			}
			catch (WebException e)
			{
				throw e;
			}
			if (response.IsSuccessStatusCode)
			{
				return JsonConvert.DeserializeObject<OrangeUploadedFileObject>(await response.Content.ReadAsStringAsync());
            } else
            {
                // A non-success HTTP status does not throw; UploadFailed listeners are notified
                // and the method returns null.
                OnUploadFailed();
            }
			return null;
		}

		public async Task<OrangeFolderObject> GetRootFolderInfo()
		{
            if (token == null)
            {
                return null;
            }
			var client = InitOrangeClient();
			var response = await client.GetAsync(ROOT_FOLDERS_URI);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<OrangeFolderObject>(await response.Content.ReadAsStringAsync());
            }
			return null;
		}

		public async Task<OrangeFolderObject> GetFolderInfo(string folderId)
		{
            if (token == null)
            {
                return null;
            }
			var client = InitOrangeClient();
			var url = String.Format(FOLDERS_URI, folderId);
			var response = await client.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<OrangeFolderObject>(await response.Content.ReadAsStringAsync());
            }
			return null;
		}

		public async Task<OrangeFileObject> GetFileInfo(string fileId)
		{
            if (token == null)
            {
                return null;
            }
			var client = InitOrangeClient();
			var url = String.Format(FILES_URI, fileId);
			var response = await client.GetAsync(url);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<OrangeFileObject>(await response.Content.ReadAsStringAsync());
            }
			return null;
		}

        /// <summary>
        /// Sends the stored refresh token through RestApi to the backend refresh endpoint, not to
        /// the cloud host.
        /// </summary>
        public async Task<OrangeAccessToken> RefreshToken()
        {
            if (this.token == null)
            {
                return null;
            }
            var req = new RefreshTokenRequest();
            req.refreshToken = this.token.refresh_token;
            String res = await rest.RefreshToken(REFRESH_URI, req);
            if (res == null)
            {
                return null;
            }
            var token = JsonConvert.DeserializeObject<OrangeAccessToken>(res);
            // Fields are updated in place on the existing token object, so refresh_token is kept
            // and any caller holding the object passed to SetToken sees the new values.
            this.token.access_token = token.access_token;
            this.token.expires_in = token.expires_in;
            this.token.alrelio_token = token.alrelio_token;
            this.rest.token = this.token.alrelio_token;
            // Raised only after the new backend token has reached RestApi, so handlers can send
            // authenticated requests straight away.
            OnTokenRefreshed();
            return this.token;
        }

        private void OnTokenRefreshed()
        {
            // The null-conditional invoke makes raising the event a no-op when nothing is
            // subscribed.
            this.TokenRefreshed?.Invoke(this, new EventArgs());
        }

        private void OnUploadFailed()
        {
            this.UploadFailed?.Invoke(this, new EventArgs());
        }
    }
}
