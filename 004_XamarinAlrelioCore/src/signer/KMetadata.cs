/*
 * Holds the metadata for a signed file: its state, path, identifiers, authorship, signatures,
 * references and a flat list of name/value properties. It also reads location values out of those
 * properties by exact name. The constructor starts every list empty, so the lookups can loop over
 * properties without a null check unless a caller assigns null. Each location getter passes a
 * fixed key to a private lookup, while GetPhotoProofLocationProps collects every property whose
 * name starts with the shared prefix.
 */
using System;
using System.Collections.Generic;
using XamarinAlrelioCore.representations;

namespace XamarinAlrelioCore.signer
{
    public class KMetadata
    {
        private const string begin = "alrelio";
        private const string end = "xeeek";

        public KFileEx.KSTATE state { get; set; }
        public string path { get; set; }
        
        public string mainIdx { get; set; }
        public string btcId { get; set; }
        public string mainName { get; set; }
        public string author { get; set; }
        public string description { get; set; }
        public DateTime creationTime { get; set; }

        public string signer { get; set; }
        public List<KSignature> signatures { get; set; }

        public List<string> references { get; set; }
        public List<string> previous { get; set; }
        public List<KProperty> properties { get; set; }

        public KMetadata()
        {
            references = new List<string>();
            previous = new List<string>();
            properties = new List<KProperty>();
            signatures = new List<KSignature>();
        }

        /// <summary>
        /// Passes mainIdx and btcId as they currently stand, so either may be null if it was never
        /// set.
        /// </summary>
        public TimestampRequest GetTimestampRequest()
        {
            return new TimestampRequest(mainIdx, btcId);
        }

        /// <summary>
        /// Scans the list in order with case-sensitive ordinal equality, so with duplicate names
        /// the earliest entry wins. A property with a null name throws here. A null return means no
        /// match, which callers can't tell apart from a stored null value.
        /// </summary>
        private string GetProp(string name)
        {
            foreach (KProperty p in properties)
            {
                if (p.name.Equals(name))
                {
                    return p.value;
                }
            }
            return null;
        }

        /// <summary>
        /// Keeps list order and matches on the prefix alone, so a name like "photoproof.locationX"
        /// is included too.
        /// </summary>
        public List<KProperty> GetPhotoProofLocationProps()
        {
            List<KProperty> ps = new List<KProperty>();
            foreach (KProperty p in properties)
            {
                if (p.name.StartsWith("photoproof.location"))
                {
                    ps.Add(p);
                }
            }
            return ps;
        }

        public string GetPhotoProofLocationStatusCode()
        {
            return GetProp("photoproof.location.status");
        }

        public string GetPhotoProofLocationLatitude()
        {
            return GetProp("photoproof.location.latitude");
        }

        public string GetPhotoProofLocationLongitude()
        {
            return GetProp("photoproof.location.longitude");
        }

        public string GetPhotoProofLocationAltitude()
        {
            return GetProp("photoproof.location.altitude");
        }

        public string GetPhotoProofLocationAccuracy()
        {
            return GetProp("photoproof.location.accuracy");
        }

        public string GetPhotoProofLocationAltitudeAccuracy()
        {
            return GetProp("photoproof.location.altitudeaccuracy");
        }

        public string GetPhotoProofLocationHeading()
        {
            return GetProp("photoproof.location.heading");
        }

        public string GetPhotoProofLocationSpeed()
        {
            return GetProp("photoproof.location.speed");
        }

        public string GetPhotoProofLocationTimestamp()
        {
            return GetProp("photoproof.location.timestamp");
        }
    }

    /// <summary>
    /// Values stay as strings, so readings such as latitude come back unparsed.
    /// </summary>
    public class KProperty
    {
        public string name { get; set; }
        public string value { get; set; }

        public KProperty(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
