/*
 * Declares a single OpenSettings call for implementers to provide.
 */
namespace PhotoProof.Source
{
    public interface IOpenSettings
    {
        void OpenSettings();
    }
}
