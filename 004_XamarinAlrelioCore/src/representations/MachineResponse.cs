/*
 * JSON-readable machine record: an id and a numeric lastAccess value.
 */
using System;

namespace XamarinAlrelioCore.representations
{
    public class MachineResponse : AbstractJson
    {
        public String id { get; set; }
        public long lastAccess {get; set; }
    }
}
