/*
 * Data record for a note, with string fields for identity, topics, state and link, plus three user
 * lists and share settings.
 */
using System.Collections.Generic;

namespace XamarinAlrelioCore.models
{
    public class Note
    {
        public string hash { get; set; }
        public string user { get; set; }
        public string kind { get; set; }
        public string topic { get; set; }
        public string nextTopic { get; set; }
        public string state { get; set; }
        public string name { get; set; }
        public string weblink { get; set; }
        /// <summary>
        /// These lists are created with the object and have no setter, so they are never null and
        /// callers add to them.
        /// </summary>
        public IList<User> participants { get; } = new List<User>();
        public IList<User> recipients { get; } = new List<User>();
        public IList<User> shareds { get; } = new List<User>();
        public ShareOption shareOption { get; set; }
    }
}
