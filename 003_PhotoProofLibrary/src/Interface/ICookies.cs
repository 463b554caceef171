/*
 * Platform hook that clears all stored cookies.
 */
using Xamarin.Forms;

namespace PhotoProofLibrary.Interface
{
    public interface ICookies
    {
        void CleanAllCookies();
    }
}
