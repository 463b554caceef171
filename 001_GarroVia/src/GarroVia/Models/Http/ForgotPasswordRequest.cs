/*
 * Carries the phone number and email for a password-reset request; AbstractJson lets it serialize
 * itself with toJson.
 */
using Newtonsoft.Json;
using GarroVia.Models.Abstracts;

namespace GarroVia.Models.Http
{
    public class ForgotPasswordRequest : AbstractJson
    {
        [JsonProperty(PropertyName="phoneNumber")]
        public string Phone { get; set; }

        [JsonProperty(PropertyName="email")]
        public string Email { get; set; }
    }
}
