using PhotoProofLibrary.Args;
using System;
using System.Net;
using System.Threading.Tasks;
using XamarinAlrelioCore.exceptions;
using XamarinAlrelioCore.representations;
using XamarinAlrelioCore.services;

namespace PhotoProofLibrary.Service
{
    /// <summary>
    /// Singleton that keeps the signed-in user and the last credits fetched. Results reach callers
    /// only through the Refreshed and GotError events, never through return values.
    /// </summary>
    public class RefreshInformationService
    {
        public event EventHandler<EventArgs> TokenRefreshed;
        private bool IsTokenRefreshed;
        private RestApi restApi;
        private OrangeService orangeService;
        private static RefreshInformationService _Instance;
        private static LoggedUser _User;
        public event EventHandler<RefreshedEventArgs> Refreshed;
        public event EventHandler<GotErrorEventArgs> GotError;
        private RemainingCredits credits;
        public long TimestampLeft
        {
            get
            {
                if (credits != null)
                {
                    return Convert.ToInt64(credits.timestamp);
                }
                // -2 means no credits have been fetched yet, which no real timestamp returns.
                return -2;
            }

        }
        private long _SpaceLeft;
        public long OrangeCloudSpaceLeft
        {
            get
            {
                if (credits != null)
                {
                    return _SpaceLeft;
                }
                // Stays -2 until credits are fetched, even if the cloud space is already known.
                return -2;
            }

        }
        public static RefreshInformationService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new RefreshInformationService();
                }
                return _Instance;
            }
        }
        public LoggedUser LoggedUser{
            get{
                return _User;
            }
            set{
                _User = value;
            }
        }


        private RefreshInformationService()
        {
            this.IsTokenRefreshed = false;
            restApi = RestApi.GetInstance();
            orangeService = OrangeService.GetInstance();
        }

        /// <summary>
        /// Refreshes token according to token type and LoggedUser
        /// </summary>
        /// <returns>A promise</returns>
        private async Task RefreshToken()
        {
            if (LoggedUser == null)
            {
                return;
            }
            // Only ALRELIO and ORANGE are handled. Any other type leaves IsTokenRefreshed unchanged.
            switch (LoggedUser.Type)
            {
                case LoggedUser.UserType.Alrelio:
                    restApi.token = LoggedUser.AlrelioToken.token;
                    IsTokenRefreshed = true;
                    break;
                case LoggedUser.UserType.Orange:
                    orangeService.SetToken(LoggedUser.OrangeToken);
                    try
                    {

                        // A WebException here is swallowed. The finally block still sets the flag,
                        // so it records that an attempt was made, not that it succeeded.
                        await orangeService.RefreshToken();
                    }
                    catch (WebException)
                    {
                       
                    }
                    finally {
                        IsTokenRefreshed = true;
                    }
                    break;

            }
        }
        /// <summary>
        /// Refresh informations according to the user informations
        /// </summary>
        /// <returns>A promise</returns>
        public async Task Refresh()
        {
            if (_User != null)
            {
                restApi = RestApi.GetInstance();
                // Nothing is fetched and no event fires unless RestApi already holds a non-empty
                // token.
                if (_User != null && !string.IsNullOrEmpty( RestApi.GetInstance().token))
                {
                    if ((_User.Type.Equals(XamarinAlrelioCore.representations.LoggedUser.UserType.Orange) && _User.OrangeToken != null)
                        || (_User.Type.Equals(XamarinAlrelioCore.representations.LoggedUser.UserType.Alrelio) && _User.AlrelioToken != null))
                    {

                        // Not awaited, so Refresh returns before any credits arrive.
                        RefreshCredits();
                    }


                }
            }
        }
        /// <summary>
        /// Retrieve credits from the server
        /// </summary>
        /// <returns>A promise</returns>
        private async Task RefreshCredits()
        {
            // Runs on the thread pool, so Refreshed and GotError are raised on a background
            // thread. Handlers that touch the UI must switch to the main thread.
            Task.Run(async () => {
                try
                {
                    // If this call throws, the catch block forgets the credits, so the finally block
                    // reports an error rather than an older value.
                    credits = await restApi.RemainingCredits();

                    if (_User != null)
                    {

                        if (_User.Type.Equals(XamarinAlrelioCore.representations.LoggedUser.UserType.Orange)
                        && _User.OrangeToken != null)
                        {
                            OrangeCloudSpace orangeCloudSpace = await OrangeService.GetInstance().GetCloudSpace();
                            _SpaceLeft = (long)orangeCloudSpace.freespace;
                            if (credits != null)
                            {
                                OnRefreshed(credits, _SpaceLeft);
                            }
                            else
                            {
                                OnGotError(new KXException());
                            }
                        }
                    }


                }
                catch (Exception)
                {
                    credits = null;
                }
                finally
                {
                    // Runs whether or not the fetch threw, so listeners get Refreshed with the
                    // space fetched, or GotError when the fetch failed.
                    if (credits != null)
                    {
                        OnRefreshed(credits, _SpaceLeft);
                    }
                    else
                    {
                        OnGotError(new KXException());
                    }
                }

            });


        }
        /// <summary>
        /// Fires an event when informations are retrieved
        /// </summary>
        /// <param name="credits">Credits retrieved from the server</param>
        /// <param name="speceLeft">Remaining space left on the cloud for Orange users</param>
        private void OnRefreshed(RemainingCredits credits, long speceLeft)
        {
            var args = new RefreshedEventArgs() { loggeduser = _User, remainingCredits = credits, orangeCloudSpaceLeft = speceLeft };
            // Checked because raising an event that has no subscribers throws a
            // NullReferenceException.
            if (Refreshed != null)
            {
                Refreshed(this, args);

            }
        }
        /// <summary>
        /// Fires an even when an exception is thrown during the retrieval of informations
        /// </summary>
        /// <param name="e">The exception</param>
        private void OnGotError(Exception e)
        {
            var args = new GotErrorEventArgs() { exception = e };
            if (GotError != null)
            {
                GotError(this, args);
            }
        }
    }
}
