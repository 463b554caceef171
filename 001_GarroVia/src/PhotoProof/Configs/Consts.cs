using System;
using GarroVia.Services;

namespace PhotoProof.Configs
{
    public static class Consts
    {
        /// <summary>
        /// Sent with every request in the X-GarroVia-Version header.
        /// </summary>
        public const string VERSIONID = "1.0.0";

        public const string EMAIL_REGEX = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";

        /// <summary>
        /// The app stops logging in after this date (UserSessionService.Login).
        /// </summary>
        public static readonly DateTime EXPDATE = new DateTime(2019, 12, 31, 23, 59, 59);

        /// <summary>
        /// Profile idx written as author in the photos' metadata, and the name of their folder.
        /// </summary>
        public const string PATRIMOINE_IDX = "PATRIMOINE";

        public const bool PROFESSIONAL = false;

        /// <summary>
        /// The reference Metadata adds to a photo taken at a mock location.
        /// </summary>
        public const string MOCK_LOCATION_TAG_IDX = "i8NMXkodx5wm6ftDqw6J3fbvgzW2BQ8BNw";

        public static class MaxPhotos
        {
            public const int SECURISER = 6;
            public const int EXPERTISER = 6;
            public const int VALORISER_PER_ROOM = 4;
            public const int SECURISER_TRANSPORT = 5;
            public const int EXPERTISER_TRANSPORT = 5;
            public const int DOCUMENTS = 3;
        }

        /// <summary>
        /// Same values as Objet.ObjetType: CLASSIC, MEUBLES, TRANSPORT.
        /// </summary>
        public enum ObjetTypes
        {
            EXPERTISER = 0,
            VALORISER = 1,
            SECURISER = 2
        }

        /// <summary>
        /// Purchase pages on the backend's host: {0} is the user's token, {1} the language code.
        /// BuyCreditsPage knows the purchase is done at /purchase/done on the same host.
        /// </summary>
        public static class BuyURLs
        {
            static string PURCHASEURL
            {
                get { return (Environment.GetEnvironmentVariable("GARROVIA_API_URL") ?? "https://" + RestService.HOST) + "/purchase"; }
            }

            public static string SECURISER_BUY_URL { get { return PURCHASEURL + "/securiser?token={0}&lang={1}"; } }
            public static string VALORISER_BUY_URL { get { return PURCHASEURL + "/valoriser?token={0}&lang={1}"; } }
            public static string AJOUTER_PIECE_URL { get { return PURCHASEURL + "/ajouterPiece?token={0}&lang={1}"; } }
            public static string EXPERTISER_BUY_URL { get { return PURCHASEURL + "/expertiser?token={0}&lang={1}"; } }
            public static string SECURISER_TRANSPORT_URL { get { return PURCHASEURL + "/securiserTransport?token={0}&lang={1}"; } }
            public static string EXPERTISER_TRANSPORT_URL { get { return PURCHASEURL + "/expertiserTransport?token={0}&lang={1}"; } }
        }
    }
}
