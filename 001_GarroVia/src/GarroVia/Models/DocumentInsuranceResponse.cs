namespace GarroVia.Models
{
    // Stored as an int, like DocumentType: Realm has no support for enums.
    public static class DocumentInsuranceResponse
    {
        public const int YES = 1;
    }
}
