/*
 * JSON payload that asks for notifications for a machine after a lastAccess value, either with an
 * explicit channel list or with an empty one.
 */
using System;
using System.Collections.Generic;

namespace XamarinAlrelioCore.representations
{
    public class GetNotificationRequest : AbstractJson
    {
        public String machineId { get; set; }

        public List<String> channels { get; set; }

        public long lastAccess { get; set; }

        public GetNotificationRequest(String machineId, List<String> channels, long lastAccess)
        {
            this.machineId = machineId;
            this.channels = channels;
            this.lastAccess = lastAccess;
        }
        /// <summary>
        /// Uses an empty list rather than null, so the serialized JSON carries channels as []
        /// instead of null.
        /// </summary>
        public GetNotificationRequest(String machineId, long lastAccess)
        {
            this.machineId = machineId;
            this.channels = new List<string>();
            this.lastAccess = lastAccess;
        }
    }
}
