/*
 * Data record for a topic, with author, dates, referenced topics and two user lists. AddShared and
 * AddReceived append only the users not already present in those lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XamarinAlrelioCore.models
{
    public class Topic
    {
        public string idx { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public int type { get; set; }
        public string path { get; set; }
        public User author { get; set; }
        public DateTimeOffset creation { get; set; }
        public DateTimeOffset lastModify { get; set; }
        public IList<Topic> references { get; } = new List<Topic>();
        public IList<User> shared { get; } = new List<User>();
        public IList<User> received { get; } = new List<User>();

        public void AddShared(List<User> users)
        {
            // Contains uses User's default equality, which compares references because User
            // defines no Equals. Two distinct objects with the same idx are both kept, while
            // repeats inside users are dropped.
            foreach (var tmp in users)
            {
                if (!shared.Contains(tmp))
                {
                    shared.Add(tmp);
                }
            }
        }

        public void AddReceived(List<User> users)
        {
            foreach (var tmp in users)
            {
                if (!received.Contains(tmp))
                {
                    received.Add(tmp);
                }
            }
        }
    }
}
