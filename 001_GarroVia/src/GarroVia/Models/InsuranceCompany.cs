using Realms;

namespace GarroVia.Models
{
    public class InsuranceCompany : RealmObject
    {
        public string Name { get; set; }

        /// <summary>
        /// Image source (URL) of the company logo.
        /// </summary>
        public string Logo { get; set; }

        public string Website { get; set; }
    }
}
