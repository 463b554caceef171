/*
 * AbstractJson subtype with alrelio and timestamp values kept as strings.
 */
using Newtonsoft.Json;

namespace XamarinAlrelioCore.representations
{
    public class RemainingCredits : AbstractJson
    {
        public string alrelio;
        public string timestamp;
    }
}
