/*
 * Whether a picture belongs to the successful or the failed set.
 */
namespace PhotoProofLibrary
{
    public enum TypeOfPicture
    {
        Success,
        Failed
    }
}
