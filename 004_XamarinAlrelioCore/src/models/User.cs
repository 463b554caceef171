/*
 * Describes a contact with profile strings, a state and the machines it owns. HasMachine and
 * GetMachine look a machine up by machineId with a linear scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XamarinAlrelioCore.models
{
    public class User
    {
        public enum Method
        {
            App,
            Weblink,
            Email
        }

        public enum Secure
        {
            // key exchange in RAW mode
            Raw,
            // key exchange using Diffie Helman
            DH
        }

        public enum State
        {
            REQUEST,
            ACCEPTED,
            DENIED,
            BLOCKED,
            TEMPORARY,
            SAVEDFORQUICKRETRIEVING
        }
    
        public string email { get; set; }
        public string fullName { get; set; }
        public string avatarUrl { get; set; }
        public string idx { get; set; }
        /// <summary>
        /// method, secure and state are plain strings, not the Method, Secure and State enums
        /// declared above.
        /// </summary>
        public string method { get; set; }
        public string secure { get; set; }
        public string state { get; set; }

        public IList<Machine> machines { get; } = new List<Machine>();

        public bool HasMachine(string machineId)
        {
            if (machines.Where(p => p.machineId == machineId).Count() > 0)
            {
                return true;
            }
            return false;
        }

        public Machine GetMachine(string machineId)
        {
            // With duplicate machineIds the first match in list order is returned; no match gives
            // null.
            var qml = machines.Where(p => p.machineId == machineId);
            if (qml.Count() != 0)
                return qml.First();
            return null;
        }
    }
}
