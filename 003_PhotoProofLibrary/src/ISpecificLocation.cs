/*
 * Platform location hooks: a mock-location check and reading a file's location.
 */
namespace PhotoProofLibrary
{
    public interface ISpecificLocation
    {
        KXLocation.StatusCode IsMockLocation(KXLocation location);

        ProcessingFile GetLocationFromFile(ProcessingFile processingFile);
    }
}
