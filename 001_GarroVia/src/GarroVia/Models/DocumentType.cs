namespace GarroVia.Models
{
    // I have used int const instead of an enum because:
    // Realm has no support for enums.
	public static class DocumentType
	{
        /// <summary>
        /// Stored in Realm as plain ints, so changing these values would misread saved records.
        /// </summary>
        public const int MISC = 0;
        public const int APPRAISE_REPORT = 1;
        public const int INSURANCE_RESPONSE = 2;
	}
}
