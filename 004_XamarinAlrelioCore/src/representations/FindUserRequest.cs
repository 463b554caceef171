/*
 * JSON search payload carrying one free-text query, serialized through AbstractJson.toJson.
 */
using System;

namespace XamarinAlrelioCore.representations
{
    public class FindUserRequest : AbstractJson
    {
        public String text { get; set; }

        public FindUserRequest(String text)
        {
            this.text = text;
        }
    }
}
