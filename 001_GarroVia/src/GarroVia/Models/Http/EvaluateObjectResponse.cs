/*
 * Receives the result of evaluating an object: remaining credit counts for each service, and the
 * object itself under the key objet.
 */
using System;
using Newtonsoft.Json;

namespace GarroVia.Models.Http
{
    public class EvaluateObjectResponse
    {
        

        /// <summary>
        /// These fields are nullable, so a key absent from the JSON stays null rather than 0, and
        /// callers can tell a missing count from zero.
        /// </summary>
        [JsonProperty(PropertyName = "securiser")]
        public int? RemainingSecuriserCredits;

        [JsonProperty(PropertyName = "expertiser")]
        public int? RemainingExpertiserCredits;

        [JsonProperty(PropertyName = "valoriser")]
        public int? RemaningValoriserCredits;

        [JsonProperty(PropertyName="securiserTransport")]
        public int? RemainingSecuriserTransportCredits;

        [JsonProperty(PropertyName="expertiserTransport")]
        public int? RemainingExpertiserTransportCredits;

        [JsonProperty(PropertyName="ajouterPiece")]
        public int? RemaningAjouterPieceCredits;

        [JsonProperty(PropertyName="objet")]
        public Objet Object;

    }
}
