/*
 * Manages one shared signed-in user for the app: it logs in, registers, resets and changes
 * passwords, updates profile fields and keeps the credit counters in sync with the server. Each
 * network method follows the same pattern: show a loading dialog, build a request object from the
 * arguments, await the matching RestService call, and map failures to an alert. ApiException shows
 * the server's error message, while WebException and TaskCanceledException show a generic "cannot
 * contact" message. CurrentUser is the shared state that every method reads or resets. Changes to
 * it are announced through UserChanged on the main thread. Login must succeed first, because the
 * update and credit methods write into CurrentUser.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using GarroVia.Exceptions;
using GarroVia.Localization;
using GarroVia.Models;
using GarroVia.Models.Authentication;
using GarroVia.Models.Http;
using PhotoProof.Helpers;
using System.Net;
using PhotoProof.Configs;
using PhotoProofLibrary;
using PhotoProofLibrary.Service;
using Xamarin.Forms;

namespace GarroVia.Services
{
    /// <summary>
    /// Process-wide holder of the session user; all callers reach it through Instance rather than
    /// constructing it.
    /// </summary>
    public class UserSessionService
    {
        private static UserSessionService _Instance;
        /// <summary>
        /// Creates the single instance on first access and returns that same object on every later
        /// call.
        /// </summary>
        public static UserSessionService Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new UserSessionService();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Null means no one is signed in; Login, Register, ForgotPassword and most network failure
        /// paths reset it to null.
        /// </summary>
        User CurrentUser;
        public User User
        {
            get { return CurrentUser; }
        }

        public event EventHandler<EventArgs> UserChanged;
        /// <summary>
        /// Marshals the event onto the UI thread so handlers can update views even when the change
        /// came from a background continuation; sender and args are both null, so handlers must
        /// read state from Instance.User.
        /// </summary>
        void OnUserChanged()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                UserChanged?.Invoke(null, null);
            });
        }

        /// <summary>
        /// Drops the session user without raising UserChanged, so listeners are not told about the
        /// sign-out.
        /// </summary>
        public void Clear()
        {
            CurrentUser = null;
        }

        /// <summary>
        /// Returns true only when the server accepts the credentials, the credit refresh keeps the
        /// user in place and the account is not locked; a locked account surfaces as a thrown
        /// ApiException rather than false.
        /// </summary>
        public async Task<bool> Login(string username, string password)
        {
            var progressDialog = UserDialogs.Instance.Loading(Loc.UserService_Connecting);

            // Local time is compared with the configured expiry; CompareTo is positive only once
            // now is strictly later, so login still proceeds at the exact expiry instant.
            if (DateTime.Now.CompareTo(Consts.EXPDATE) > 0)
            {
                // The loading dialog is hidden before every alert so the overlay does not sit on
                // top of the message.
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.Transport_AppExpired_Message, Loc.Transport_AppExpired_Title, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }

            LoginRequest currentInputUser = new LoginRequest
            {
                Email = username,
                Password = password
            };

            LoginResponse response = null;
            try
            {
                // The REST call runs on the thread pool and its result is captured through the
                // closure; exceptions thrown inside still surface at this await, so the catch
                // blocks below see them.
                await Task.Run(async () =>
                {
                    response = await RestService.Instance.Login(currentInputUser);
                });
            }
            catch (ApiException ex)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(ex.ErrorCodeMessage, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            catch (WebException wx)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            catch (TaskCanceledException tx)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            progressDialog.Hide();


            // A null response without an exception is treated as a failed login.
            if (response != null)
            {
                CurrentUser = response.User;

                // The same Token instance is stored on the user and handed to RestService, so
                // later authenticated requests use the token from this login.
                Token t = new Token
                {
                    AuthToken = response.Token
                };

                // Credentials are persisted only after the server accepted them.
                PhotoProof.Helpers.Settings.UserName = username;
                PhotoProof.Helpers.Settings.Password = password;
                // User returns CurrentUser, which was just assigned from the response, so this
                // writes onto the new session user.
                User.AuthToken = t;

                RestService.Instance.GarroViaToken = t;

                UserDialogs.Instance.Toast(Loc.UserService_Connected, TimeSpan.FromSeconds(5));

                // The credit refresh runs before the lock check; if it hits a network error,
                // GetCredits clears CurrentUser, which the next check turns into a failed login.
                await GetCredits();

                if (CurrentUser == null)
                {
                    return false;
                }

                // Status "LOCKED" aborts with error code 106. CurrentUser keeps the locked user,
                // and UserChanged is not raised.
                if (CurrentUser != null && CurrentUser.Status != null && CurrentUser.Status.Equals("LOCKED"))
                {
                    throw new ApiException() { ErrorCode = 106, Type = ApiException.ExceptionType.Uncategorized };
                }
                else
                {
                    OnUserChanged();

                    // This task is not awaited, so Login returns true immediately. Location
                    // listening starts later, and only if the permission check returns true.
                    Task.Run(async () =>
                    {
                        if (await PermissionService.Instance.CheckNeededPermissions())
                            LocationService.Instance.StartListening();
                    });
                    return true;
                }
            }
            else
            {
                CurrentUser = null;
                return false;
            }
        }

        /// <summary>
        /// Creates the account on the server but never signs in: CurrentUser ends null whatever the
        /// outcome, so the caller must run Login afterwards.
        /// </summary>
        public async Task<bool> Register(string username, string password, string firstName, string lastName, string phoneNumber, string partnerCode)
        {

            var progressDialog = UserDialogs.Instance.Loading(Loc.UserService_CreatingAccount);

            // Language is fixed to "FR" for new accounts, whatever the device locale.
            User currentInputUser = new User
            {
                Name = firstName,
                LastName = lastName,
                Email = username,
                Password = password,
                PhoneNumber = phoneNumber,
                Lang = "FR",
                PartnerCode = partnerCode
            };
            bool success = false;
            try
            {
                await Task.Run(async () =>
                {
                    success = await RestService.Instance.Register(currentInputUser);
                });
            }
            catch (ApiException ex)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CreatingAccountError, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            catch (WebException wx)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            catch (TaskCanceledException tx)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            progressDialog.Hide();


            // On success, only the username is stored; the password is saved in settings only by a
            // later successful Login or ChangePassword.
            if (success)
            {
                PhotoProof.Helpers.Settings.UserName = username;
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CreatingAccountOk_Message, Loc.UserService_CreatingAccountOk_Title, Loc.Common_Ok);
            }
            CurrentUser = null;

            return success;
        }

        /// <summary>
        /// Sends the email and phone pair to the reset endpoint and reports the server's answer;
        /// CurrentUser is cleared on every path, success included.
        /// </summary>
        public async Task<bool> ForgotPassword(string username, string phone)
        {

            var progressDialog = UserDialogs.Instance.Loading(Loc.UserService_SendingRequest);

            ForgotPasswordRequest currentInputUser = new ForgotPasswordRequest
            {
                Email = username,
                Phone = phone
            };
            bool success = false;
            try
            {
                await Task.Run(async () =>
                {
                    success = await RestService.Instance.ForgotPassword(currentInputUser);
                });
            }
            catch (ApiException ex)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(ex.ErrorCodeMessage, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            catch (WebException wx)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            catch (TaskCanceledException tx)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            progressDialog.Hide();

            CurrentUser = null;
            return success;
        }


        /// <summary>
        /// Sends only the new password; the request carries no email, so the server must identify
        /// the account from the token RestService already holds after Login.
        /// </summary>
        public async Task<bool> ChangePassword(string password)
        {

            var progressDialog = UserDialogs.Instance.Loading(Loc.UserService_SavingNewPassword);

            LoginRequest currentInputUser = new LoginRequest
            {
                Password = password
            };
            bool success = false;
            try
            {
                await Task.Run(async () =>
                {
                    success = await RestService.Instance.ChangePassword(currentInputUser);
                });
            }
            catch (ApiException ex)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(ex.ErrorCodeMessage, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            catch (WebException wx)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            catch (TaskCanceledException tx)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            progressDialog.Hide();
            // Keeps the stored password matching the server, but only once the change is
            // confirmed; a failed call leaves the old stored value.
            if (success)
            {
                PhotoProof.Helpers.Settings.Password = password;
                UserDialogs.Instance.Toast(Loc.UserService_SavedNewPassword, TimeSpan.FromSeconds(5));
            }

            return success;
        }

        /// <summary>
        /// Requires a signed-in user: on success the new values are copied into CurrentUser, which
        /// is then dereferenced.
        /// </summary>
        public async Task<bool> UpdateAddress(string address, int postalCode, string city, string country)
        {
            var progressDialog = UserDialogs.Instance.Loading(Loc.UserService_Saving);

            User currentInputUser = new User
            {
                Address = address,
                PostalCode = postalCode,
                City = city,
                Country = country
            };
            bool success = false;
            try
            {
                // Called without Task.Run, so the call starts on the caller's context.
                success = await RestService.Instance.UpdateAddress(currentInputUser);
            }
            catch (ApiException ex)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(ex.ErrorCodeMessage, Loc.Common_Error, Loc.Common_Ok);
                return false;
            }
            catch (WebException wx)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            catch (TaskCanceledException tx)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            progressDialog.Hide();


            // The local copy changes only after the server confirmed the update, so a failed save
            // leaves the displayed address unchanged.
            if (success)
            {
                CurrentUser.Address = address;
                CurrentUser.City = city;
                CurrentUser.PostalCode = postalCode;
                CurrentUser.Country = country;

                OnUserChanged();
            }
            return success;
        }

        /// <summary>
        /// Same flow as UpdateAddress for the phone number: server first, then the local copy and a
        /// UserChanged notification on success.
        /// </summary>
        public async Task<bool> UpdatePhone(string phone)
        {
            var progressDialog = UserDialogs.Instance.Loading(Loc.UserService_Saving);

            User currentInputUser = new User
            {
                PhoneNumber = phone,
            };
            bool success = false;
            try
            {
                success = await RestService.Instance.UpdatePhoneNumber(currentInputUser);
            }
            catch (ApiException ex)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(ex.ErrorCodeMessage, Loc.Common_Error, Loc.Common_Ok);
                return false;
            }
            catch (WebException wx)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            catch (TaskCanceledException tx)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            progressDialog.Hide();

            if (success)
            {
                CurrentUser.PhoneNumber = phone;
                OnUserChanged();
            }
            return success;
        }

        /// <summary>
        /// Same flow for the language code; lang is passed through as given, with no check against
        /// a list of languages.
        /// </summary>
        public async Task<bool> UpdateLang(string lang)
        {
            var progressDialog = UserDialogs.Instance.Loading(Loc.UserService_Saving);

            User currentInputUser = new User
            {
                Lang = lang,
            };
            bool success = false;
            try
            {
                success = await RestService.Instance.UpdateLang(currentInputUser);
            }
            catch (ApiException ex)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(ex.ErrorCodeMessage, Loc.Common_Error, Loc.Common_Ok);
                return false;
            }
            catch (WebException wx)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            catch (TaskCanceledException tx)
            {
                progressDialog.Hide();
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            progressDialog.Hide();


            if (success)
            {
                CurrentUser.Lang = lang;
                OnUserChanged();
            }
            return success;
        }

        /// <summary>
        /// Refreshes the six remaining-credit counters from the server without a loading dialog, so
        /// Login can call it after hiding its own. Returns true only when a result came back.
        /// </summary>
        public async Task<bool> GetCredits()
        {
            User result = null;
            try
            {
                result = await RestService.Instance.GetCredits();
            }
            catch (ApiException ex)
            {
                await UserDialogs.Instance.AlertAsync(ex.ErrorCodeMessage, Loc.Common_Error, Loc.Common_Ok);
                return false;
            }
            catch (WebException wx)
            {
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            catch (TaskCanceledException tx)
            {
                await UserDialogs.Instance.AlertAsync(Loc.UserService_CantContactRalrimexAPI, Loc.Common_Error, Loc.Common_Ok);
                CurrentUser = null;
                return false;
            }
            // Only the credit counters are copied from the result; the other fields of
            // CurrentUser, including the token, are kept.
            if (result != null)
            {
                CurrentUser.RemainingSecuriser = result.RemainingSecuriser;
                CurrentUser.RemainingExpertiser = result.RemainingExpertiser;
                CurrentUser.RemainingValoriser = result.RemainingValoriser;
                CurrentUser.RemainingAjouterPiece = result.RemainingAjouterPiece;
                CurrentUser.RemainingSecuriserTransport = result.RemainingSecuriserTransport;
                CurrentUser.RemainingExpertiserTransport = result.RemainingExpertiserTransport;
                OnUserChanged();
            }
            return result != null;
        }

        /// <summary>
        /// Overwrites three counters with the given values, turning null into 0; for example (3,
        /// null, 5) sets securiser 3, expertiser 0 and valoriser 5, then raises one notification.
        /// It requires a signed-in user.
        /// </summary>
        public void UpdateCredits(int? RemaningSecuriser, int? RemainingExpertiser, int? RemainingValoriser)
        {
            if (RemaningSecuriser != null)
                User.RemainingSecuriser = RemaningSecuriser;
            else
                User.RemainingSecuriser = 0;

            if (RemainingExpertiser != null)
                User.RemainingExpertiser = RemainingExpertiser;
            else
                User.RemainingExpertiser = 0;

            if (RemainingValoriser != null)
                User.RemainingValoriser = RemainingValoriser;
            else
                User.RemainingValoriser = 0;
            OnUserChanged();
        }

        /// <summary>
        /// Same null-to-zero rule as above, also applied to the piece counter.
        /// </summary>
        public void UpdateCredits(int? RemaningSecuriser, int? RemainingExpertiser, int? RemainingValoriser, int? RemainingAjouterPiece)
        {
            if (RemaningSecuriser != null)
                User.RemainingSecuriser = RemaningSecuriser;
            else
                User.RemainingSecuriser = 0;

            if (RemainingExpertiser != null)
                User.RemainingExpertiser = RemainingExpertiser;
            else
                User.RemainingExpertiser = 0;
            if (RemainingValoriser != null)
                User.RemainingValoriser = RemainingValoriser;
            else
                User.RemainingValoriser = 0;

            if (RemainingAjouterPiece != null)
                User.RemainingAjouterPiece = RemainingAjouterPiece;
            else
                User.RemainingAjouterPiece = 0;

            OnUserChanged();
        }

        /// <summary>
        /// Applies the null-to-zero rule to the securiser, expertiser, valoriser and piece
        /// counters, then raises one notification.
        /// </summary>
        public void UpdateCredits(int? RemaningSecuriser, int? RemainingExpertiser, int? RemainingValoriser, int? RemainingAjouterPiece, int? RemainingSecuriserTransport)
        {
            if (RemaningSecuriser != null)
                User.RemainingSecuriser = RemaningSecuriser;
            else
                User.RemainingSecuriser = 0;

            if (RemainingExpertiser != null)
                User.RemainingExpertiser = RemainingExpertiser;
            else
                User.RemainingExpertiser = 0;
            if (RemainingValoriser != null)
                User.RemainingValoriser = RemainingValoriser;
            else
                User.RemainingValoriser = 0;

            if (RemainingAjouterPiece != null)
                User.RemainingAjouterPiece = RemainingAjouterPiece;
            else
                User.RemainingAjouterPiece = 0;

            OnUserChanged();
        }


        /// <summary>
        /// Applies the null-to-zero rule to the securiser, expertiser, valoriser, piece and
        /// expertiser-transport counters before notifying listeners once.
        /// </summary>
        public void UpdateCredits(int? RemaningSecuriser, int? RemainingExpertiser, int? RemainingValoriser, int? RemainingAjouterPiece, int? RemainingSecuriserTransport, int? RemainingExpertiserTransport)
        {
            if (RemaningSecuriser != null)
                User.RemainingSecuriser = RemaningSecuriser;
            else
                User.RemainingSecuriser = 0;

            if (RemainingExpertiser != null)
                User.RemainingExpertiser = RemainingExpertiser;
            else
                User.RemainingExpertiser = 0;

            if (RemainingValoriser != null)
                User.RemainingValoriser = RemainingValoriser;
            else
                User.RemainingValoriser = 0;
            if (RemainingAjouterPiece != null)
                User.RemainingAjouterPiece = RemainingAjouterPiece;
            else
                User.RemainingAjouterPiece = 0;
            if (RemainingExpertiserTransport != null)
                User.RemainingExpertiserTransport = RemainingExpertiserTransport;
            else
                User.RemainingExpertiserTransport = 0;
            OnUserChanged();
        }
    }
}
