/*
 * Result of a notification poll: notes, per-channel news entries, and posts typed only as Object.
 */
using System;
using System.Collections.Generic;
using XamarinAlrelioCore.models;
namespace XamarinAlrelioCore.representations
{
    public class GetNotificationResponse
    {
        public List<Notification> notes { get; set; }
        public Object posts { get; set; }
        public List<ChannelNews> channels { get; set; }
    }
}
