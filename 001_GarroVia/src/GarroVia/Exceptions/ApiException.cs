/*
 * Holds an API failure as a numeric error code plus a coarse category, and turns the code into a
 * localized message for the user. Codes are grouped by hundreds: 0 and 1 form the local range, and
 * the 100s and 200s each begin with an "unregistered" catch-all at the range base. Callers create
 * the exception with the empty constructor, then set the public fields. ErrorCodeMessage reads
 * ErrorCode on each access.
 */
using System;
using System.Linq;

namespace GarroVia.Exceptions
{
    public class ApiException : Exception
    {
        /// <summary>
        /// Codes d'erreur spécifiques renvoyés par l'API Sésame (voir WS.md).
        /// </summary>
        public static class ErrorCodes
        {
            /// <summary>
            /// Each range starts with a catch-all at its base (0, 100, 200), followed by specific
            /// codes.
            /// </summary>
            public const int UnregisteredLocalError = 0;
            public const int NoTokenProvided = 1;

            public const int UnregisteredRalrimexError = 100;
            public const int BadUsernameOrPassword = 101;
            public const int AccountBlocked = 102;
            public const int AccountInactive = 103;
            public const int BadToken = 104;
            public const int AppVersionTooOld = 105;
            public const int ForceChangePassword = 106;
            public const int ServerUnavailable = 107;

            public const int UnregisteredSesameError = 200;
            public const int InvalidContract = 201;
            public const int ContractUserMismatch = 202;
            public const int UnknownUser = 203;
            
        }

        /// <summary>
        /// Plain public fields, set after construction. ErrorCode should hold one of the ErrorCodes
        /// constants, or ErrorCodeMessage falls back to the default text.
        /// </summary>
        public int ErrorCode;
        public ExceptionType Type;

        public string ErrorCodeMessage
        {
            get
            {
                // Codes with no case here, such as BadToken, ForceChangePassword and the whole 200
                // range, fall to Error_Default.
                switch (ErrorCode)
                {
                    case ErrorCodes.UnregisteredLocalError:
                        return Localization.Loc.Error_LocalUnattended;
                    case ErrorCodes.NoTokenProvided:
                        return Localization.Loc.Error_NoTokenProvided;
                    case ErrorCodes.UnregisteredRalrimexError:
                        return Localization.Loc.Error_UnregisteredRalrimexError;
                    case ErrorCodes.BadUsernameOrPassword:
                        return Localization.Loc.Error_BadUsernameOrPassword;
                    case ErrorCodes.AccountBlocked:
                        return Localization.Loc.Error_AccountBlocked;
                    case ErrorCodes.AccountInactive:
                        return Localization.Loc.Error_AccountInactive;
                    case ErrorCodes.ServerUnavailable:
                        return Localization.Loc.Error_ServerUnavailable;
                    case ErrorCodes.AppVersionTooOld:
                        // The message is chosen by substring matches on the REST host. A host
                        // containing ".qa." or ".preprod." gets the generic expiry text, and any
                        // other host gets the store text.
                        if (Services.RestService.HOST.Contains(".qa.") || Services.RestService.HOST.Contains(".preprod."))
                            return Localization.Loc.Transport_AppExpired_Message;
                        else
                            // store environment
                            return Localization.Loc.Transport_AppExpiredStore_Message;

                    default:
                        return Localization.Loc.Error_Default;
                        
                }
            }
        }

        /// <summary>
        /// This category is kept separately from ErrorCode, and ErrorCodeMessage does not read it.
        /// </summary>
        public enum ExceptionType
        {
            Uncategorized,
            BadRequest,
            Forbidden,
            NoTokenSent,
            Unavailable
        }

        public ApiException() : base() { }
    }
}
