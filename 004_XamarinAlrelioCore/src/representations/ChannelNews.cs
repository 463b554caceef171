/*
 * One entry of GetNotificationResponse.channels: a channel id, a new-post count and a list of post
 * strings.
 */
using System;
using System.Collections.Generic;

namespace XamarinAlrelioCore.representations
{
    public class ChannelNews
    {
        public String channelId { get; set; }

        public int newPosts { get; set; }

        public List<String> posts { get; set; }
    }
}
