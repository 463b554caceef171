/*
 * Holds one insurance contract: the issuing company and its number.
 */
using Realms;

namespace GarroVia.Models
{
    public class InsuranceContract : RealmObject
    {
        public InsuranceCompany Company { get; set; }

        public string ContractNumber { get; set; }
    }
}
