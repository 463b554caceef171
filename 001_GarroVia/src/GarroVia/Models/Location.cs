/*
 * Turns a KXLocation reading into a Realm-stored Location so a photo keeps its position with it.
 * From copies the fields one by one and passes a null reading through as null.
 */
using System;
using Realms;
using PhotoProofLibrary;

namespace GarroVia.Models
{
    /// <summary>
    /// Stored copy of a KXLocation; Status holds the KXLocation.StatusCode as an int.
    /// </summary>
    public class Location : RealmObject
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
        public double Altitude { get; set; }
        public double AltitudeAccuracy { get; set; }
        public double Speed { get; set; }
        public double Heading { get; set; }
        public DateTimeOffset Timestamp { get; set; }
        /// <summary>
        /// Read it back by casting to KXLocation.StatusCode; an int that is not one of its members
        /// still casts without error.
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// A file processed without a location gives null.
        /// </summary>
        public static Location From(KXLocation location)
        {
            if (location == null)
            {
                return null;
            }

            // Returns a new unmanaged object holding the values as they were at the call; it
            // reaches the database only when it is added to a Realm inside a write.
            return new Location
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                Accuracy = location.Accuracy,
                Altitude = location.Altitude,
                AltitudeAccuracy = location.AltitudeAccuracy,
                Speed = location.Speed,
                Heading = location.Heading,
                Timestamp = location.Timestamp,
                Status = (int)location.Status
            };
        }
    }
}
