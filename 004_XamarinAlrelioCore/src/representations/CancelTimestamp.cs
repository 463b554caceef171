/*
 * An AbstractJson subtype that carries only a public topicIdx field.
 */
using Newtonsoft.Json;

namespace XamarinAlrelioCore.representations
{
    public class CancelTimestamp : AbstractJson
    {
        public string topicIdx;
    }
}
