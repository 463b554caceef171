/*
 * Wraps the alrelio REST API in a lazily created singleton whose public async methods each build
 * an endpoint URL, send one HTTP request and turn the response into a model object, a bool, a
 * string or an AuthenticationException. Requests go through private helpers: a new HttpClient is
 * built per call by InitClient, and then POST or GET is sent either without the session or with
 * the shared token and version properties as headers. Callers must set token and version on the
 * instance before using the authenticated calls. Transport failures surface as the inner exception
 * of HttpRequestException or as a WebException, while HTTP error statuses come back as responses
 * for each public method to map.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using XamarinAlrelioCore.exceptions;
using XamarinAlrelioCore.models;
using Xamarin.Forms;
using XamarinAlrelioCore.representations;

namespace XamarinAlrelioCore.services
{
	/**
 * Allow simple or alrelio token authenticated REST requests to alrelio API endpoints.
 */
	public class RestApi
	{
		/// <summary>
		/// Serves as both the default host for BASE and the value of the Host header on every
		/// request, even when ALRELIO_API_URL points BASE at another server.
		/// </summary>
		static private string HOST = "api.docproof.example";
		/// <summary>
		/// Read once, when the type is first initialized; changing the environment variable
		/// afterwards has no effect on this value.
		/// </summary>
		public static string BASE = Environment.GetEnvironmentVariable("ALRELIO_API_URL") ?? "https://" + HOST;
		/// <summary>
		/// These URLs are built from BASE by static initializers in textual order, so assigning
		/// BASE at run time does not change any of them.
		/// </summary>
		static private string AUTHENTICATE = BASE + "/rest/authenticate";
		/// <summary>
		/// The {0} placeholder takes a path suffix, e.g. string.Format(USERS, "/find") gives BASE +
		/// "/rest/users/find", and an empty argument gives the collection URL itself.
		/// </summary>
		static private string USERS = BASE + "/rest/users{0}";
		static private string TOPICS = BASE + "/rest/topics{0}";
		static private string LICENSES = BASE + "/rest/licenses{0}";
		static string APPLEPAYMENTVERIFY = BASE + "/rest/payment/apple/verifyReceipt";
		/// <summary>
		/// Filled by GetIAPProducts with the version number, the platform name and the category, in
		/// that order.
		/// </summary>
		static string GETPRODUCTS = BASE + "/rest/products/list?app={0}&platform={1}&category={2}";
		static string USEREVENT = BASE + "/rest/users/userEvent";




		/// <summary>
		/// Request timeout in seconds, applied by InitClient.
		/// </summary>
		private static int TIMEOUT = 10;

		/// <summary>
		/// Holds the single instance returned by GetInstance, so token and version are shared by
		/// every caller.
		/// </summary>
		private static RestApi instance;

		/// <summary>
		/// Sent verbatim as the Authorization header value, with no scheme prefix, by the token
		/// helpers; nothing in this class assigns it.
		/// </summary>
		public string token
		{
			get;
			set;
		}

		/// <summary>
		/// Sent as X-Alrelio-Version by every GET helper and by the token POST helpers;
		/// GetIAPProducts also expects it to be non-null.
		/// </summary>
		public string version
		{
			get;
			set;
		}

		/// <summary>
		/// Private so that instances are obtained only through GetInstance.
		/// </summary>
		private RestApi () {
		}

		/**
     * Get the singleton instance.
     *
     * @return the rest client
     */
		public static RestApi GetInstance () {
			// The instance is created on the first call and reused afterwards.
			if (instance == null)
			{
				instance = new RestApi();
			}
			return instance;
		}

		/// <summary>
		/// Builds a fresh client with JSON Accept, Host and User-Agent headers; callers add
		/// authentication headers to its defaults, so each request gets its own header set.
		/// </summary>
		private HttpClient InitClient () {
			HttpClient client = new HttpClient ();
			// Arguments are days, hours, minutes, seconds and milliseconds, so TIMEOUT = 10 yields
			// a 10-second limit; an expired timeout raises TaskCanceledException, which the
			// helpers' HttpRequestException handlers do not catch.
			client.Timeout = new TimeSpan (0, 0, 0, TIMEOUT, 0);
			// Responses whose buffered content exceeds 256000 bytes fail instead of being read.
			client.MaxResponseContentBufferSize = 256000;
			client.DefaultRequestHeaders.Accept.Add (new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue ("application/json"));
			client.DefaultRequestHeaders.TryAddWithoutValidation ("Host", HOST);
			client.DefaultRequestHeaders.TryAddWithoutValidation ("User-Agent", "Xamarin");
			return client;
		}

		/// <summary>
		/// Sends a JSON string with neither Authorization nor version headers; a non-success status
		/// is returned to the caller, not thrown.
		/// </summary>
		private async Task<HttpResponseMessage> PostAsync (string url, string data)
		{
			Uri uri = new Uri (url);
			HttpClient client = InitClient ();
			StringContent content = new StringContent (data, Encoding.UTF8, "application/json");
			HttpResponseMessage response = null;
			try
			{
				response = await client.PostAsync (uri, content);
			}
			catch (HttpRequestException e)
			{
				// Unwraps HttpRequestException so callers see the underlying network exception, or
				// a WebException when there is none.
				if (e.InnerException != null)
					throw e.InnerException;
				else
					throw new WebException ("Unknown network error");
			}
			return response;
		}

		/// <summary>
		/// Same as the string overload, except the body comes from data.toJson().
		/// </summary>
		private async Task<HttpResponseMessage> PostAsync (string url, AbstractJson data)
		{
			Uri uri = new Uri (url);
			HttpClient client = InitClient ();
			StringContent content = new StringContent (data.toJson (), Encoding.UTF8, "application/json");
			HttpResponseMessage response = null;
			try
			{
				response = await client.PostAsync (uri, content);
			}
			catch (HttpRequestException e)
			{
				if (e.InnerException != null)
					throw e.InnerException;
				else
					throw new WebException ("Unknown network error");
			}
			return response;
		}

		/// <summary>
		/// Adds token and version headers before posting; otherwise matches PostAsync, including
		/// the exception unwrapping.
		/// </summary>
		private async Task<HttpResponseMessage> PostWithTokenAsync (string url, string data) {
			Uri uri = new Uri (url);
			HttpClient client = InitClient ();
			StringContent content = new StringContent (data, Encoding.UTF8, "application/json");
			client.DefaultRequestHeaders.TryAddWithoutValidation ("Authorization", token);
			client.DefaultRequestHeaders.TryAddWithoutValidation ("X-Alrelio-Version", version);
			HttpResponseMessage response = null;
			try
			{
				response = await client.PostAsync (uri, content);
			}
			catch (HttpRequestException e)
			{
				if (e.InnerException != null)
					throw e.InnerException;
				else
					throw new WebException ("Unknown network error");
			}
			return response;
		}

		/// <summary>
		/// AbstractJson variant of the token POST; the body is produced by data.toJson().
		/// </summary>
		private async Task<HttpResponseMessage> PostWithTokenAsync (string url, AbstractJson data) {
			Uri uri = new Uri (url);
			HttpClient client = InitClient ();
			StringContent content = new StringContent (data.toJson (), Encoding.UTF8, "application/json");
			client.DefaultRequestHeaders.TryAddWithoutValidation ("Authorization", token);
			client.DefaultRequestHeaders.TryAddWithoutValidation ("X-Alrelio-Version", version);
			HttpResponseMessage response = null;
			try {
				response = await client.PostAsync (uri, content);
			} catch (HttpRequestException e) {
				if (e.InnerException != null) {
					throw e.InnerException;
				} else {
					throw new WebException ("Unknown network error");
				}
			}
			return response;
		}

		/// <summary>
		/// Authenticated GET; the response is returned whatever its status, leaving status mapping
		/// to the public methods.
		/// </summary>
		private async Task<HttpResponseMessage> GetWithTokenAsync (string url) {
			Uri uri = new Uri (url);
			HttpClient client = InitClient ();
			client.DefaultRequestHeaders.TryAddWithoutValidation ("Authorization", token);
			client.DefaultRequestHeaders.TryAddWithoutValidation ("X-Alrelio-Version", version);
			HttpResponseMessage response = null;
			try
			{
				response = await client.GetAsync (uri);
			}
			catch (HttpRequestException e)
			{
				if (e.InnerException != null)
				{
					throw e.InnerException;
				}
				else
				{
					throw new WebException ("Unknown network error");
				}
			}
			return response;
		}

		/// <summary>
		/// Unauthenticated GET: it sends the version header but no Authorization, so a 401 here
		/// never becomes TokenInvalidOrExpired.
		/// </summary>
		private async Task<HttpResponseMessage> GetAsync (string url) {
			Uri uri = new Uri (url);
			HttpClient client = InitClient ();
			client.DefaultRequestHeaders.TryAddWithoutValidation ("X-Alrelio-Version", version);
			HttpResponseMessage response = null;
			try
			{
				response = await client.GetAsync (uri);
			}
			catch (HttpRequestException e)
			{
				if (e.InnerException != null)
				{
					throw e.InnerException;
				}
				else
				{
					throw new WebException ("Unknown network error");
				}
			}
			return response;
		}

		/**
         * Reset password for the user having this email address.
         *
         * @param email : the user's email
         * @return success
         */
		public async Task<bool> ResetPassword (string email)
		{
			string escapedEmail = Uri.EscapeDataString (email);
			string url = string.Format (USERS, "/password-reset?email=" + escapedEmail);
			HttpResponseMessage response = await GetAsync (url);
			// Any non-success status gives false; only network errors and timeouts throw.
			if (response.IsSuccessStatusCode)
			{
				return true;
			}
			return false;
		}

		/**
         * Register a new user (cannot be validated)
         *
         * @param request
         * @return success
         */
		public async Task<bool> register (RegisterUserRequest request)
		{
			// The empty suffix posts to BASE + "/rest/users" without a token.
			string url = string.Format (USERS, "");
			HttpResponseMessage response = await PostAsync (url, request);
			if (response.IsSuccessStatusCode)
			{
				return true;
			}
			return false;
		}

		/**
         * Authenticate first or second step.
         *
         * @param credentials
         * @return alrelio token + user idx
         * @throws AuthenticationException: BadUsernameOrPassword, RequireFidoKey, RequireLowerSecurityLevel
         */
		public async Task<Credentials> authenticate (AuthenticationRequest credentials)
		{
			string responseText = string.Empty;
			// Serializes the request first so the string overload is used; no token is sent, since
			// this call obtains the credentials.
			var response = await PostAsync (AUTHENTICATE, credentials.toJson());
			responseText = await response.Content.ReadAsStringAsync ();
			// Checked on the raw body before the status code, so this text raises
			// RequireLowerSecurityLevel whatever status accompanies it.
			if (responseText.Contains ("Require lower secure level"))
			{
				throw AuthenticationException.RequireLowerSecurityLevel;
			}
			if (response.IsSuccessStatusCode)
			{
				// A successful body naming both "authenticateRequests" and "U2F" means a second,
				// FIDO step is needed, so it raises RequireFidoKey instead of returning
				// credentials.
				if (responseText.Contains ("authenticateRequests") && responseText.Contains ("U2F"))
				{
					throw AuthenticationException.RequireFidoKey;
				}
				return JsonConvert.DeserializeObject<Credentials> (responseText);
			}
			// Only 401 is mapped to bad credentials; any other failing status falls through to
			// null.
			if (response.StatusCode.Equals (HttpStatusCode.Unauthorized))
			{
				throw AuthenticationException.BadUsernameOrPassword;
			}
			return null;
		}

		/**
         * Get a profile given an idx
         *
         * @param idx
         * @return profile
         * @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
         */
		public async Task<User> GetUser (string idx)
		{
			// Like the other token calls, a success body is deserialized, 401 raises
			// TokenInvalidOrExpired, 406 raises ApplicationOutOfDate, and any other status yields
			// null, e.g. idx "42" requests BASE + "/rest/users/42".
			string url = string.Format (USERS, "/" + idx);
			HttpResponseMessage response = await GetWithTokenAsync (url);
			if (response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync ();
				return JsonConvert.DeserializeObject<User> (content);
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return null;
		}

		/**
         * Find existing profiles given a query
         *
         * @param query
         * @return profiles
         * @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
         */
		public async Task<List<User>> FindUsers (string query)
		{
			string url = string.Format (USERS, "/find");
			// The query string is wrapped in a FindUserRequest so the AbstractJson overload
			// produces the body.
			HttpResponseMessage response = await PostWithTokenAsync (url, new FindUserRequest (query));
			if (response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync ();
				return JsonConvert.DeserializeObject<List<User>> (content);
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return null;
		}

		/**
         * Get notifications.
         * @param profileIdx
         * @param request
         * @return notifications
         * @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
         */
		public async Task<List<Notification>> GetNotifications (string profileIdx, GetNotificationRequest request)
		{
			string url = string.Format (USERS, "/" + profileIdx + "/notifications");
			HttpResponseMessage response = await PostWithTokenAsync (url, request);
			if (response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync ();
				// The server wraps the list; only its notes field is returned.
				return JsonConvert.DeserializeObject<GetNotificationResponse> (content).notes;
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return null;
		}

		/**
         * Push notifications at once.
         *
         * @param request
         * @return success
         * @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
         */
		public async Task<bool> PushNotifications (List<NotificationRequest> request)
		{
			string url = string.Format (TOPICS, "/batch-notifications");
			// The list is serialized here into a JSON array and sent through the string overload;
			// other failing statuses return false rather than null.
			HttpResponseMessage response = await PostWithTokenAsync (url, JsonConvert.SerializeObject (request));
			if (response.IsSuccessStatusCode)
			{
				return true;
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return false;
		}

		/**
         * Get the machines of the user.
         *
         * @return machines
         * @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
         */
		public async Task<List<MachineResponse>> GetMachines ()
		{
			// No profile id in the path, so the server resolves the user from the Authorization
			// token.
			string url = string.Format (USERS, "/machines");
			HttpResponseMessage response = await GetWithTokenAsync (url);
			if (response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync ();
				return JsonConvert.DeserializeObject<List<MachineResponse>> (content);
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return null;
		}

		/**
         * Get a list of user online.
         *
         * @param users
         * @return online user list
         * @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
         */
		public async Task<List<string>> GetUserOnline (List<string> users)
		{
			string url = string.Format (USERS, "/status");
			// The ids are posted as a JSON array of strings, and the reply is deserialized as
			// another string array.
			HttpResponseMessage response = await PostWithTokenAsync (url, JsonConvert.SerializeObject (users));
			if (response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync ();
				return JsonConvert.DeserializeObject<List<string>> (content);
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return null;
		}

		/**
         * Get last logged in machine information
         *
         * @param profileIdx
         * @param machineId
         * @return information about the machine
         * @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
         */
		public async Task<LastAccessResponse> GetLastAccess (string profileIdx, string machineId)
		{
			// Both ids become path segments, e.g. "p1" and "m7" give BASE + "/rest/users/p1/m7".
			string url = string.Format (USERS, "/" + profileIdx + "/" + machineId);
			HttpResponseMessage response = await GetWithTokenAsync (url);
			if (response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync ();
				return JsonConvert.DeserializeObject<LastAccessResponse> (content);
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return null;
		}

		/**
         * Get S3 upload URL.
         *
         * @param size
         * @return presigned url
         * @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
         */
		public async Task<PresignUrlResponse> GetPresignedUrl (long size)
		{
			// The size is appended in decimal, e.g. 1048576 gives BASE +
			// "/rest/topics/getPresignedUrl/1048576".
			string url = string.Format (TOPICS, "/getPresignedUrl/" + size);
			HttpResponseMessage response = await GetWithTokenAsync (url);
			if (response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync ();
				return JsonConvert.DeserializeObject<PresignUrlResponse> (content);
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return null;
		}

		/**
         * Make public the given topic data
         *
         * @param request
         * @return success
         * @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
         */
		public async Task<bool> MakePublicDocument (PublicDocumentRequest request)
		{
			string url = string.Format (TOPICS, "/publicDocument");
			HttpResponseMessage response = await PostWithTokenAsync (url, request);
			if (response.IsSuccessStatusCode)
			{
				// The body of a success response is not read; only the status decides the result.
				return true;
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return false;
		}

		/**
         * Make a topic out of arbitrary data
         *
         * @param request
         * @return timestamp information
         * @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
         */
		public async Task<TimestampResponse> Timestamp (TimestampRequest request)
		{
			string url = string.Format (TOPICS, "/timestamp");
			// Posts the request object and returns the server's timestamp description, or null for
			// unmapped failures.
			HttpResponseMessage response = await PostWithTokenAsync (url, request);
			if (response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync ();
				return JsonConvert.DeserializeObject<TimestampResponse> (content);
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return null;
		}

		/**
         * Get Topic creation information
         *
         * @param topicIdx
         * @return timestamp information
         * @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
         */
		public async Task<TimestampResponse> TimestampInfo (string topicIdx)
		{
			// Uses the same TimestampResponse shape as Timestamp, read back by topic id with GET.
			string url = string.Format (TOPICS, "/timestamp/" + topicIdx);
			HttpResponseMessage response = await GetWithTokenAsync (url);
			if (response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync ();
				return JsonConvert.DeserializeObject<TimestampResponse> (content);
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return null;
		}

		/**
         * Cancel Timestamp before confirmation
         * @param cancelTimestampRequest
         * @return success
         * @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
         */
		public async Task<bool> CancelTimestamp (CancelTimestamp cancelTimestampRequest)
		{
			// Returns true on success, false on unmapped failures, and throws on 401 or 406.
			string url = string.Format (TOPICS, "/cancelTimestamp");
			HttpResponseMessage response = await PostWithTokenAsync (url, cancelTimestampRequest);
			if (response.IsSuccessStatusCode)
			{
				return true;
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return false;
		}

		/**
         * Get remaining credits
         *
         * @return remaining credits
         * @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
         */
		public async Task<RemainingCredits> RemainingCredits ()
		{
			// The LICENSES template with a fixed suffix gives BASE +
			// "/rest/licenses/remainingCredits".
			string url = string.Format (LICENSES, "/remainingCredits");
			HttpResponseMessage response = await GetWithTokenAsync (url);
			if (response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync ();
				return JsonConvert.DeserializeObject<RemainingCredits> (content);
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return null;
		}

		/**
         * Refresh a token
         *
         * @param url
         * @param request
         * @return new token
         * @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
         */
		public async Task<string> RefreshToken (string url, AbstractJson request)
		{
			// The caller supplies the full URL, and the current token is sent with the request.
			HttpResponseMessage response = await PostWithTokenAsync (url, request);
			if (response.IsSuccessStatusCode)
			{
				// The raw body is returned as the new token, without JSON parsing.
				return await response.Content.ReadAsStringAsync ();
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return null;
		}

		/**
	* send User event
	*
	* @param userEvent
	* @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
	*/
		public async Task SendUserEvent (UserEvent userEvent)
		{
			// A single event is sent as a one-element JSON array.
			List<UserEvent> userEventRequest = new List<UserEvent> ();
			userEventRequest.Add (userEvent);
			HttpResponseMessage response = await PostWithTokenAsync (USEREVENT, JsonConvert.SerializeObject (userEventRequest));
			if (response.IsSuccessStatusCode)
			{
				return;
			}
			// Statuses other than success, 401 and 406 complete silently with no error.
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
		}

		/**
	* Verify a receipt
	*
	* @param receipt
	* @return whether the receipt is valid
	* @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
	*/
		public async Task<bool> VerifyReceipt (Receipt receipt)
		{
			HttpResponseMessage response = await PostWithTokenAsync (APPLEPAYMENTVERIFY, JsonConvert.SerializeObject (receipt));
			if (response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync ();
				VerifyResponse responseContent = JsonConvert.DeserializeObject<VerifyResponse> (content);
				// Validity depends only on the Status field being 0 (IAPStatusCodes.Ok); any other
				// value gives false.
				return (responseContent.Status == IAPStatusCodes.Ok);
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return false;
		}

		/// <summary>
		/// Receipt status values; only Ok is compared in this class.
		/// </summary>
		private static class IAPStatusCodes {
			public static long Ok = 0;
			public static long BadSign = 21003;
			public static long Unauthorized = 21010;
			public static long ServerNotAvailable = 21005;
			public static long BadServer = 21007;
			public static long BadServer2 = 21008;
		}

		/**
	* Get the in-app products
	*
	* @param category
	* @return products
	* @throws AuthenticationException: TokenInvalidOrExpired, ApplicationOutOfDate
	*/
		public async Task<List<IAPProduct>> GetIAPProducts (string category = "ALL")
		{
			// The local shadows the property and keeps the part before the first '-', e.g.
			// "2.3.1-beta" becomes "2.3.1"; the version property must be set first.
			string version = this.version.Split ('-') [0];
			// Any platform other than Android is reported as "IOS".
			string platform = Device.RuntimePlatform == Device.Android ? "ANDROID" : "IOS";
			// With the defaults this gives a URL ending in
			// "?app=2.3.1&platform=ANDROID&category=ALL"; the values are inserted unescaped.
			string url = String.Format (GETPRODUCTS, version, platform, category);
			HttpResponseMessage response = await GetWithTokenAsync (url);
			if (response.IsSuccessStatusCode)
			{
				string content = await response.Content.ReadAsStringAsync ();
				return JsonConvert.DeserializeObject <List<IAPProduct>> (content);
			}
			if ((int)response.StatusCode == 401)
			{
				throw AuthenticationException.TokenInvalidOrExpired;
			}
			if ((int)response.StatusCode == 406)
			{
				throw AuthenticationException.ApplicationOutOfDate;
			}
			return null;
		}
	}
}
