/*
 * A plain record linking a machineId with two key strings, a contact's public key and that
 * contact.
 */
namespace XamarinAlrelioCore.models
{
    public class Machine
    {
        public string myPublicKey { get; set; }
        public string myPrivateKey { get; set; }
        public string machineId { get; set; }
        public string contactPublicKey { get; set; }
        public User contact { get; set; }
    }
}
