/*
 * Pairs a profile index and a machine id with a numeric lastAccess value, readable through
 * AbstractJson.fromJson.
 */
using System;

namespace XamarinAlrelioCore.representations
{
    public class LastAccessResponse : AbstractJson
    {
        public String profileIdx { get; set; }
        public String machineId { get; set; }
        public long lastAccess { get; set; }
    }
}
