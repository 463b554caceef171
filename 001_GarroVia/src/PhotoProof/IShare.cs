/*
 * Declares sharing a file, sharing it by email, and opening a URL in a browser.
 */
namespace PhotoProof
{
    public interface IShare
    {
        void ShareDocumentFile(string filepath);
        void OpenUrlInBrowser(string url);
        void ShareByEmail(string filepath);

    }
}
