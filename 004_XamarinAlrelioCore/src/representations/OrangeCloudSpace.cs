/*
 * Holds one freespace amount as an unsigned 64-bit value.
 */
namespace XamarinAlrelioCore.representations
{
    public class OrangeCloudSpace
    {
        public ulong freespace { get; set; }
    }
}
