/*
 * AbstractJson subtype that carries a single refreshToken string.
 */
using Newtonsoft.Json;

namespace XamarinAlrelioCore.representations
{
    public class RefreshTokenRequest : AbstractJson
    {
        public string refreshToken { get; set; }
    }
}
