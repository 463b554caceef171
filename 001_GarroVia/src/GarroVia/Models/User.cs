/*
 * Holds the account as one Realm object. Fields marked JsonProperty carry the profile and the
 * credit counts to and from the backend. AuthToken and InsuranceContracts have no such mark, so
 * with opt-in serialization they stay on the device.
 */
using System.Collections.Generic;
using Realms;
using Newtonsoft.Json;
using GarroVia.Models.Authentication;

namespace GarroVia.Models
{
    /// <summary>
    /// The account as the backend sends and receives it. The Remaining* counts are the credits
    /// left, named as in the credit responses.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class User : RealmObject
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "lastName")]
        public string LastName { get; set; }

        [JsonProperty(PropertyName = "email")]
        public string Email { get; set; }

        /// <summary>
        /// This is marked JsonProperty, so JSON built from this object carries the password as
        /// stored here.
        /// </summary>
        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }

        [JsonProperty(PropertyName = "phoneNumber")]
        public string PhoneNumber { get; set; }

        [JsonProperty(PropertyName = "lang")]
        public string Lang { get; set; }

        [JsonProperty(PropertyName = "partnerCode")]
        public string PartnerCode { get; set; }

        [JsonProperty(PropertyName = "address")]
        public string Address { get; set; }

        /// <summary>
        /// Null when the backend sends no postal code, which differs from a code of 0.
        /// </summary>
        [JsonProperty(PropertyName = "postalCode")]
        public int? PostalCode { get; set; }

        [JsonProperty(PropertyName = "city")]
        public string City { get; set; }

        [JsonProperty(PropertyName = "country")]
        public string Country { get; set; }

        /// <summary>
        /// "LOCKED" when the user must change the password.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public string Status { get; set; }

        /// <summary>
        /// Kept only on the device, next to the account it authenticates.
        /// </summary>
        public Token AuthToken { get; set; }

        /// <summary>
        /// Get-only, as Realm requires for a to-many list. Add to it rather than replace it, and
        /// once the object is managed, only inside a write transaction.
        /// </summary>
        public IList<InsuranceContract> InsuranceContracts { get; } = new List<InsuranceContract>();

        /// <summary>
        /// Null means no count was received, which differs from zero credits left.
        /// </summary>
        [JsonProperty(PropertyName = "securiser")]
        public int? RemainingSecuriser { get; set; }

        [JsonProperty(PropertyName = "expertiser")]
        public int? RemainingExpertiser { get; set; }

        [JsonProperty(PropertyName = "valoriser")]
        public int? RemainingValoriser { get; set; }

        [JsonProperty(PropertyName = "ajouterPiece")]
        public int? RemainingAjouterPiece { get; set; }

        [JsonProperty(PropertyName = "securiserTransport")]
        public int? RemainingSecuriserTransport { get; set; }

        [JsonProperty(PropertyName = "expertiserTransport")]
        public int? RemainingExpertiserTransport { get; set; }
    }
}
