/*
 * Wraps the backend REST API behind one shared RestService instance. It covers account calls
 * (register, login, password, profile updates, user details), object calls (create, list, fetch,
 * estimate, secure photos, upload photos, add categories) and timestamp lookup. Each public method
 * builds a URL from the static string constants and sends it through one of the private helpers,
 * which all create a fresh HttpClient via InitClient. The token helpers add
 * GarroViaToken.AuthToken as the Authorization header, so GarroViaToken must be set before any
 * call except Register, ForgotPassword and Login. Failed responses become ApiException through a
 * status-to-type mapping that is repeated in each method, with Login adding a special case for
 * server errors.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using GarroVia.Models.Http;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using GarroVia.Models;
using GarroVia.Models.Abstracts;
using GarroVia.Models.Authentication;
using GarroVia.Exceptions;
using System.IO;
using PhotoProof;
using Xamarin.Forms;

namespace GarroVia.Services
{
    /// <summary>
    /// Apart from GarroViaToken and AppVersion, the class keeps no per-call state. Every endpoint
    /// is a static string, so all calls go to the same backend whichever method makes them.
    /// </summary>
    public class RestService
    {
        /// <summary>
        /// HOST feeds the default base URL. InitClient also sends HOST as the Host header, and it
        /// does so even when GARROVIA_API_URL points BASEURL at another server.
        /// </summary>
        public static String HOST = "app-backend.example";
        /// <summary>
        /// Static fields are initialized from top to bottom. HOST must stay above BASEURL, and
        /// BASEURL must stay above every URL built from it. If a prefix were moved below a field
        /// that uses it, that prefix would still be null, and the concatenation would produce a
        /// bare path such as "/user". When the GARROVIA_API_URL environment variable is set, its
        /// value replaces the scheme and host part, and "/api/v1" is still appended.
        /// </summary>
        private static String BASEURL = (Environment.GetEnvironmentVariable("GARROVIA_API_URL") ?? "https://"+HOST)+"/api/v1";
        private static String USERURL = BASEURL + "/user";
        private static String CREDITSURL = USERURL + "/details";
        private static String UPDATEURL = USERURL + "/update";
        private static String UPDATEADDRESSURL = UPDATEURL + "/address";
        private static String UPDATEPHONEURL = UPDATEURL + "/phoneNumber";
        private static String UPDATELANGURL = UPDATEURL + "/lang";
        private static String LOGINURL = USERURL + "/login";
        private static String REGISTERURL = USERURL + "/register";
        private static String FORGOTPASSURL = USERURL + "/forgotPassword";
        private static String OBJECTURL = BASEURL + "/object";
        /// <summary>
        /// Templates containing {0} are filled by String.Format with an object id. For example, id
        /// 42 gives BASEURL + "/object/42". A null int? id formats as an empty string, so the
        /// templates with a suffix then yield "/object//...".
        /// </summary>
        private static String GETOBJECTURL = OBJECTURL + "/{0}";
        private static String CREATEOBJECTURL = OBJECTURL + "/create";
        private static String SECURISERURL = OBJECTURL + "/{0}/securiser";
        private static String UPLOADPHOTO = OBJECTURL + "/{0}/photo";
        /// <summary>
        /// Unlike the other templates, GETTIMESTAMP is filled with a photo idx string, not a
        /// numeric object id.
        /// </summary>
        private static String GETTIMESTAMP = BASEURL + "/photo/timestamp/{0}";
        private static String ESTIMATEURL = OBJECTURL + "/{0}/estimate";
        private static String CHANGEPASSWORDURL = UPDATEURL + "/password";
        private static String ADDCATEGORY = OBJECTURL + "/{0}/addCategory";
        private static String ADDCATEGORIES = OBJECTURL + "/{0}/addCategories";
        /// <summary>
        /// Sets the timeout, in seconds, that InitClient gives every new HttpClient. GetAsync
        /// overrides it with 600 on its own client.
        /// </summary>
        static int TIMEOUTSEC = 120;
        private static RestService _Instance;
        /// <summary>
        /// This field is set from outside the class. The token helpers read AuthToken from it on
        /// every call and refuse to send anything while it is null.
        /// </summary>
        public Token GarroViaToken;
        /// <summary>
        /// AppVersion is read once, when the singleton is constructed. InitClient sends it as the
        /// X-GarroVia-Version header on every request.
        /// </summary>
        public string AppVersion = PhotoProof.Configs.Consts.VERSIONID;



        /// <summary>
        /// The constructor is private, so Instance is the only way to obtain the object and the
        /// token it holds.
        /// </summary>
        private RestService()
        {
        }

        /// <summary>
        /// Lazily creates the single shared instance on first access. GarroViaToken lives on this
        /// instance, so setting it once after login authenticates every later call.
        /// </summary>
        public static RestService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new RestService();
                }

                return _Instance;
            }
        }

        /*
         * Category Calls
         */

        public async Task<List<Category>> AddCategories(int? objetId, int? count)
        {
            // count is an int?, so a null count makes the lifted comparison false. Null therefore
            // takes the same path as 0 or a negative value: the BadRequest throw at the end, whose
            // ApiException carries no ErrorCode.
            if(count > 0)
            {
                AddCategoriesRequest req = new AddCategoriesRequest();
                // Name is set from Category.PrefixPerLang and sent together with Count. For
                // example, count 3 is serialized as Count 3 with that prefix, in a single POST.
                req.Name = Category.PrefixPerLang;
                req.Count = count;
                // The request is serialized with JsonConvert and posted through the string token
                // overload. On success the body is parsed as a list of Category, not a single one.
                HttpResponseMessage response = await PostWithTokenAsync(String.Format(ADDCATEGORIES, objetId),
                          JsonConvert.SerializeObject(req));
                if(response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<List<Category>>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    // This failure handling is repeated throughout the class. The body is parsed
                    // as an ErrorResponse. When the body is empty, DeserializeObject returns null;
                    // that case and ErrorCode 0 are both replaced by ErrorCode 100. A body that is
                    // not JSON makes DeserializeObject throw, so no ApiException is built in that
                    // case.
                    ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse> (await response.Content.ReadAsStringAsync ());

                    if (res == null || res.ErrorCode == 0)
                        res = new ErrorResponse { ErrorCode = 100 };

                    // The status code selects the exception Type: 400 gives BadRequest, 403 gives
                    // Forbidden, and any other status, such as 401, 404 or 500, gives
                    // Uncategorized. Each carries the ErrorCode chosen above; for example, a 403
                    // whose body has ErrorCode 0 becomes Forbidden with ErrorCode 100.
                    if (response.StatusCode == HttpStatusCode.BadRequest)
                        throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                    else if (response.StatusCode == HttpStatusCode.Forbidden)
                        throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                    else
                        throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
                }

            }
            else
                throw new ApiException { Type = ApiException.ExceptionType.BadRequest};
        }

        /// <summary>
        /// This is the single-category variant of AddCategories. It uses the same prefix name but
        /// sends no count, performs no validation of objetId, and parses the reply as one Category
        /// object.
        /// </summary>
        public async Task<Category> AddCategory(int? objetId)
        {
                AddCategoryRequest req = new AddCategoryRequest();
                req.Name = Category.PrefixPerLang;
                HttpResponseMessage response = await PostWithTokenAsync(String.Format(ADDCATEGORY, objetId),
                          JsonConvert.SerializeObject(req));
                if(response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<Category>(await response.Content.ReadAsStringAsync());
                }
                else
                {
                    ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse> (await response.Content.ReadAsStringAsync ());

                    if (res == null || res.ErrorCode == 0)
                        res = new ErrorResponse { ErrorCode = 100 };

                    if (response.StatusCode == HttpStatusCode.BadRequest)
                        throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                    else if (response.StatusCode == HttpStatusCode.Forbidden)
                        throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                    else
                        throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
                }
        }

        /*
         * Timestamp Calls
         */

        public async Task<Timestamp> GetTimestamp(string idx)
        {
            // Only null and empty ids are rejected. A whitespace-only idx is formatted into the
            // URL as given.
            if (string.IsNullOrEmpty(idx))
                throw new ArgumentException("Can't get object with no Id");
            
            // This call requires GarroViaToken. When the token is missing, the helper throws
            // ApiException with ErrorCode 1 before any request is made.
            HttpResponseMessage response = await GetWithTokenAsync(String.Format(GETTIMESTAMP,idx));

            if (response.IsSuccessStatusCode)
            {
                string getResp = await response.Content.ReadAsStringAsync();
                // On a success status, a body that is not valid Timestamp JSON returns null
                // instead of throwing. Callers must therefore handle a null result as well as
                // ApiException.
                try{
                    return JsonConvert.DeserializeObject<Timestamp>(await response.Content.ReadAsStringAsync());
                }catch(JsonException jsonParseException){
                    return null;
                }
                    
            }
            else
            {
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }

        }
             

        /*
         * Securiser Call
         */

        public async Task<SecuriserResponse> Securiser(int objetId, string idx)
        {
            // The idx is wrapped in a bare Photo so that both single-photo paths share one request
            // builder. Unlike the list overload, this path does not reject a null or empty idx; it
            // is added to Idxs as given.
            return await Securiser(objetId, new Photo { Idx = idx });
        }

        public async Task<SecuriserResponse> Securiser(int objetId, Photo photo)
        {
            SecuriserRequest request = new SecuriserRequest();
            // Even a single photo goes into the Idxs collection, so the endpoint receives a
            // one-element collection rather than a scalar.
            request.Idxs.Add(photo.Idx);

            // objetId fills the {0} of SECURISERURL; for example, 7 gives BASEURL +
            // "/object/7/securiser".
            HttpResponseMessage response = await PostWithTokenAsync(String.Format(SECURISERURL, objetId),
                                                                  JsonConvert.SerializeObject (request));

            if (response.IsSuccessStatusCode)
            {
                string getResp = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<SecuriserResponse>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }

        }

        public async Task<SecuriserResponse> Securiser(int objetId, List<Photo> photos)
        {
            SecuriserRequest request = new SecuriserRequest();

            // Validation happens while the request is built. The first photo with a null or empty
            // Idx throws before anything is sent, so one bad photo aborts the whole batch. An
            // empty list passes this check and posts a request with no idxs.
            foreach (Photo photo in photos) 
            {
                if (string.IsNullOrEmpty (photo.Idx))
                    throw new ArgumentException ("One of the photo's Idx is null or empty, can't secure it.");

                request.Idxs.Add (photo.Idx); 
            }

            HttpResponseMessage response = await PostWithTokenAsync(String.Format(SECURISERURL, objetId),
                                                                  JsonConvert.SerializeObject (request));

            if (response.IsSuccessStatusCode)
            {
                string getResp = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<SecuriserResponse>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }

        }


        public async Task<Objet> GetObjet(Objet objet)
        {
            // Only Id 0 is rejected here, so negative ids reach the URL. UploadPhoto, by contrast,
            // rejects any Id that is zero or negative.
            if (objet.Id == 0)
                throw new ArgumentException("Can't get object with no Id");
            
            HttpResponseMessage response = await GetWithTokenAsync(String.Format(GETOBJECTURL, objet.Id));

            if (response.IsSuccessStatusCode)
            {
                string getResp = await response.Content.ReadAsStringAsync();
                // As in GetTimestamp, a malformed success body yields null rather than an
                // exception.
                try{
                    return JsonConvert.DeserializeObject<Objet>(await response.Content.ReadAsStringAsync());
                }catch(JsonException jsonParseException){
                    return null;
                }
                    
            }
            else
            {
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }
        }

        public async Task<bool> ChangePassword(LoginRequest request)
        {
            // request is a LoginRequest, so the AbstractJson overload serializes it with its own
            // toJson instead of JsonConvert. On success the method returns true without reading
            // the body; on failure it throws and never returns false.
            HttpResponseMessage response = await PostWithTokenAsync(CHANGEPASSWORDURL,
                                                                    request);

            if (response.IsSuccessStatusCode)
            {
                return true;

            }
            else
            {
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }
        }

        public async Task<User> GetCredits()
        {
            // The method issues an authenticated GET to the details endpoint and deserializes the
            // whole payload into a User object.
            HttpResponseMessage response = await GetWithTokenAsync(CREDITSURL);

            if (response.IsSuccessStatusCode)
            {
                string getResp = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<User>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }

        }

        public async Task<Photo> UploadPhoto(Objet objet, Photo photo)
        {
            // Both guards run before any I/O. The second guard checks FilePath, while the bytes
            // and the file name sent below come from ImageSourceFilePath.
            if (objet.Id <= 0)
                throw new ArgumentException("Objet ID is not initialized");

            if (String.IsNullOrEmpty(photo.FilePath))
                throw new ArgumentException("FilePath is not provided");

            using MultipartFormDataContent form = new MultipartFormDataContent();
            // The position field depends on the object type. For Type 2 objects it carries the
            // photo's TransportStatus, falling back to "DURING_TRANSPORT" when that is null. For
            // every other type it carries Position, and StringContent throws ArgumentNullException
            // if Position is null.
            StringContent strPosition;
            if (objet.Type == 2)
            {
                var str = photo.TransportStatus;
                if(photo.TransportStatus == null)
                    str = "DURING_TRANSPORT";
                strPosition = new StringContent(str);
            }
            else
                strPosition = new StringContent(photo.Position);

            StringContent strIdx = new StringContent(photo.Idx);
            // Category is converted to text with ToString. The part is built for every upload but
            // added to the form only for objects that are not migrated.
            StringContent strCatID = new StringContent(photo.Category.ToString());

			// The image is opened through the IFileSystemTools service resolved from the
			// Xamarin.Forms DependencyService. The underlying stream of the returned reader is
			// what gets sent. Disposing form at the end of the method disposes this StreamContent
			// and, with it, the stream.
			var imgStream = Xamarin.Forms.DependencyService.Get<PhotoProof.IFileSystemTools> ().GetStreamReaderFromFile (photo.ImageSourceFilePath).BaseStream;

            // This part streams the file bytes as application/octet-stream, with no encoding or
            // transformation applied here.
            StreamContent bas64 = new StreamContent(imgStream);
            bas64.Headers.Add("Content-Type", "application/octet-stream");
            form.Add(strPosition, "position");
            form.Add(strIdx, "idx");
            // A migrated object gets no categoryId part, so its upload carries only the position,
            // idx and photo parts.
            if (!objet.IsMigrated)
                form.Add(strCatID, "categoryId");
            // The form part names are fixed strings. The photo part also carries a file name,
            // taken from ImageSourceFilePath with its directory stripped.
            form.Add(bas64, "photo", Path.GetFileName(photo.ImageSourceFilePath));

            // The form goes through the multipart helper, so the request keeps the form's own
            // multipart content type and boundary instead of application/json.
            HttpResponseMessage res = await PostWithMultipartTokenAsync(String.Format(UPLOADPHOTO, objet.Id), form);

            if (res.IsSuccessStatusCode)
            {
                // The response is parsed into a new Photo object. The photo passed in is not
                // updated, so callers must use the returned value.
                return JsonConvert.DeserializeObject<Photo>(await res.Content.ReadAsStringAsync());
            }
            else
            {
                ErrorResponse error = JsonConvert.DeserializeObject<ErrorResponse>(await res.Content.ReadAsStringAsync());

                if (error == null || error.ErrorCode == 0)
                    error = new ErrorResponse { ErrorCode = 100 };

                if (res.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = error.ErrorCode };
                else if (res.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = error.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = error.ErrorCode };
            }
        }

        public async Task<EvaluateObjectResponse> EvaluateObject(Objet request)
        {
            // Only Id 0 is rejected. The estimate POST sends an empty string as its JSON body, so
            // no object fields are sent, only the id in the URL.
            if (request.Id == 0)
                throw new ArgumentException("No object Id is present");

            HttpResponseMessage response = await PostWithTokenAsync(String.Format(ESTIMATEURL, request.Id), "");
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<EvaluateObjectResponse>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }
        }


        public async Task<Objet> CreateObjet(Objet request)
        {
            // The whole Objet is serialized with JsonConvert. The request object itself is not
            // modified; any values in the reply exist only on the returned Objet.
            HttpResponseMessage response = await PostWithTokenAsync(CREATEOBJECTURL,
                                                                  JsonConvert.SerializeObject(request));

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<Objet>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }
        }


        public async Task<List<Objet>> GetAllObjets()
        {
            // The object list comes from a GET on the bare OBJECTURL. The request sends no query
            // parameters and no body, and the reply is parsed as a list.
            HttpResponseMessage response = await GetWithTokenAsync(OBJECTURL);

            if (response.IsSuccessStatusCode)
            {
                string getResp = await response.Content.ReadAsStringAsync();

                return JsonConvert.DeserializeObject<List<Objet>>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }
        }

        public async Task<bool> UpdateAddress(User request)
        {
            // Posts the whole User as JSON. Success returns true without reading the body; failure
            // throws, so false is never returned. UpdatePhoneNumber and UpdateLang follow the same
            // shape with their own URLs.
            HttpResponseMessage response = await PostWithTokenAsync(UPDATEADDRESSURL,
                                                                  JsonConvert.SerializeObject(request));

            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            else
            {
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }
        }

        public async Task<bool> UpdatePhoneNumber(User request)
        {
            // The method has the same shape as UpdateAddress, but it posts the whole User to
            // UPDATEPHONEURL.
            HttpResponseMessage response = await PostWithTokenAsync(UPDATEPHONEURL,
                                                                  JsonConvert.SerializeObject(request));

            if (response.IsSuccessStatusCode)
            {
                return true;
            }
            else
            {
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }
        }

        public async Task<bool> UpdateLang(User request)
        {
            // The method has the same shape as UpdateAddress, but it posts the whole User to
            // UPDATELANGURL.
            HttpResponseMessage response = await PostWithTokenAsync(UPDATELANGURL,
                                                                  JsonConvert.SerializeObject(request));

            if (response.IsSuccessStatusCode)
            {
                return true;

            }
            else
            {
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }
        }

        public async Task<bool> Register(User request)
        {
            // Register, ForgotPassword and Login use the helpers without a token, so they work
            // before GarroViaToken is set.
            HttpResponseMessage response = await PostAsync(REGISTERURL,
                                                                  JsonConvert.SerializeObject(request));

            if (response.IsSuccessStatusCode)
            {
                return true;
                
            }
            else
            {
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }
        }

        public async Task<bool> ForgotPassword(ForgotPasswordRequest request)
        {
            // ForgotPasswordRequest goes through the AbstractJson overload of PostAsync, so the
            // body is whatever its toJson returns, and no token is needed.
            var response = await PostAsync(FORGOTPASSURL ,request);

            if (response.IsSuccessStatusCode)
            {
                return true;

            }
            else
            {
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(await response.Content.ReadAsStringAsync());

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }
        }

        public async Task<LoginResponse> Login(LoginRequest request)
        {
            // Login uses the helper without a token. On success the LoginResponse is returned, and
            // nothing here stores a token into GarroViaToken; that step is left to the caller.
            HttpResponseMessage response = await PostAsync(LOGINURL, request);

            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<LoginResponse>(await response.Content.ReadAsStringAsync());
            }
            else
            {
                // The body is read once into jsonResponse so it can be parsed after the status
                // test. A 500 or 503 status short-circuits to Type Unavailable with ErrorCode 107
                // before any parsing, so an error page that is not JSON does not make
                // DeserializeObject throw for those two statuses.
                string jsonResponse = await response.Content.ReadAsStringAsync();
                if(response.StatusCode.Equals(HttpStatusCode.InternalServerError) || (response.StatusCode.Equals(HttpStatusCode.ServiceUnavailable)))
                    throw new ApiException { Type = ApiException.ExceptionType.Unavailable, ErrorCode = 107};
                ErrorResponse res = JsonConvert.DeserializeObject<ErrorResponse>(jsonResponse);

                if (res == null || res.ErrorCode == 0)
                    res = new ErrorResponse { ErrorCode = 100 };

                if (response.StatusCode == HttpStatusCode.BadRequest)
                    throw new ApiException { Type = ApiException.ExceptionType.BadRequest, ErrorCode = res.ErrorCode };
                else if (response.StatusCode == HttpStatusCode.Forbidden)
                    throw new ApiException { Type = ApiException.ExceptionType.Forbidden, ErrorCode = res.ErrorCode };
                else
                    throw new ApiException { Type = ApiException.ExceptionType.Uncategorized, ErrorCode = res.ErrorCode };
            }
                
        }

        /// <summary>
        /// InitClient builds a new HttpClient for each request, so the Authorization header a token
        /// helper adds stays on that one client. MaxResponseContentBufferSize caps a buffered
        /// response at 256000 bytes. A larger body makes the send fail with HttpRequestException,
        /// which the helpers handle like any other network failure.
        /// </summary>
        HttpClient InitClient()
        {
            HttpClient httpClient = new HttpClient()
            {
                Timeout = TimeSpan.FromSeconds (TIMEOUTSEC),
                MaxResponseContentBufferSize = 256000
            };
            // Accept asks for JSON on every call, including multipart uploads and the requests
            // that expect only a status code.
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            // TryAddWithoutValidation adds the Host, User-Agent and version values as plain
            // strings without header parsing. When an add is refused, the method returns false,
            // and that result is ignored here.
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Host", HOST);
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "Xamarin");
            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("X-GarroVia-Version", AppVersion);

            return httpClient;
        }

        /// <summary>
        /// The unauthenticated JSON POST. It replaces HttpRequestException with the inner exception
        /// when there is one, and otherwise with a WebException, so callers see the underlying
        /// network exception type. Timeouts surface as TaskCanceledException, which is not caught
        /// here.
        /// </summary>
        async Task<HttpResponseMessage> PostAsync (string url, string data)
        {
            try{
                var content = new StringContent(data, Encoding.UTF8, "application/json");

                return await InitClient().PostAsync(new Uri (url), content);
        
        }catch(HttpRequestException requestException){
                if(requestException.InnerException != null)
                    throw requestException.InnerException;
                else
                    throw new WebException("Unknown network error");
            }
    }

        /// <summary>
        /// This overload works like the string one but asks the AbstractJson object for its own
        /// JSON through toJson. A null data throws NullReferenceException inside the try block, and
        /// that exception passes through uncaught.
        /// </summary>
        async Task<HttpResponseMessage> PostAsync(string url, AbstractJson data)
        {
            try
            {
                var content = new StringContent(data.toJson(), Encoding.UTF8, "application/json");

                return await InitClient().PostAsync(new Uri(url), content);
            }catch(HttpRequestException requestException){
                if(requestException.InnerException != null)
                    throw requestException.InnerException;
                else
                    throw new WebException("Unknown network error");
            }
        }

        async Task<HttpResponseMessage> PostWithTokenAsync(string url, string data)
        {
            // This guard runs before any network access. Calling a token-based method before
            // GarroViaToken is set fails here with ErrorCode 1 and the default exception Type.
            if (GarroViaToken == null)
                throw new ApiException { ErrorCode = 1 };
            try{
                
                // The client is local, so the Authorization header added next exists only on this
                // request. The raw AuthToken string is the entire header value; no scheme prefix
                // is added here.
                var content = new StringContent (data, Encoding.UTF8, "application/json");
                var client = InitClient();
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", GarroViaToken.AuthToken);
                return await client.PostAsync (new Uri (url), content);

            }catch(HttpRequestException requestException){
                if(requestException.InnerException != null)
                    throw requestException.InnerException;
                else
                    throw new WebException("Unknown network error");
            }
        }

        async Task <HttpResponseMessage> PostWithMultipartTokenAsync(string url, MultipartFormDataContent data)
        {
            // The same token guard as in PostWithTokenAsync: with no token, it throws ApiException
            // with ErrorCode 1 and makes no network access.
            if (GarroViaToken == null)
                throw new ApiException { ErrorCode = 1 };

            try{
                var client = InitClient();
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", GarroViaToken.AuthToken);

                // The form is passed as the request content unchanged. Its multipart content type
                // and boundary come from MultipartFormDataContent itself, not from InitClient.
                return await client.PostAsync (new Uri (url), data);

            }catch(HttpRequestException requestException){
                if(requestException.InnerException != null)
                    throw requestException.InnerException;
                else
                    throw new WebException("Unknown network error");
			}

        }

        /// <summary>
        /// The AbstractJson twin of the string token overload, used by ChangePassword. The body
        /// comes from data.toJson(), and the Authorization header is added in the same way.
        /// </summary>
        async Task<HttpResponseMessage> PostWithTokenAsync(string url, AbstractJson data)
        {
            if (GarroViaToken == null)
                throw new ApiException { ErrorCode = 1 };
            try{
                var content = new StringContent(data.toJson(), Encoding.UTF8, "application/json");
                var client = InitClient();
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", GarroViaToken.AuthToken);  
                return await client.PostAsync(new Uri(url), content);
            }catch(HttpRequestException requestException){
                if(requestException.InnerException != null)
                    throw requestException.InnerException;
                else
                    throw new WebException("Unknown network error");
            }
        }



        /// <summary>
        /// The GET counterpart of the token helpers, used by GetTimestamp, GetObjet, GetCredits and
        /// GetAllObjets. It sends no body, adds the same raw Authorization header, and unwraps
        /// HttpRequestException in the same way.
        /// </summary>
        async Task<HttpResponseMessage> GetWithTokenAsync(string url)
        {
            if (GarroViaToken == null)
                throw new ApiException { ErrorCode = 1 };
            try{
                var client = InitClient();
                client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", GarroViaToken.AuthToken);

                return await client.GetAsync (new Uri (url));
            }catch(HttpRequestException requestException){
                if(requestException.InnerException != null)
                    throw requestException.InnerException;
                else
                    throw new WebException("Unknown network error");
            }
        }

        /// <summary>
        /// This unauthenticated GET raises the client timeout from TIMEOUTSEC to 600 seconds. The
        /// change works because it is made on a freshly built client before any request is sent;
        /// HttpClient refuses a Timeout change after its first request.
        /// </summary>
        async Task<HttpResponseMessage> GetAsync(string url)
        {
            try{
                var client = InitClient();
                client.Timeout = TimeSpan.FromSeconds(600);
                return await client.GetAsync(new Uri (url));
            }catch(HttpRequestException requestException){
                if(requestException.InnerException != null)
                    throw requestException.InnerException;
                else
                    throw new WebException("Unknown network error");
            }
              
        }

    }

}
