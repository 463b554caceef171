/*
 * String codes for transport stages before and after packing and unpacking.
 */
namespace GarroVia.Models
{
	public static class TransportStatus
	{
        public const string BEFORE_PACKING = "BEFORE_PACKING";
        public const string AFTER_PACKING = "AFTER_PACKING";
        public const string BEFORE_UNPACKING = "BEFORE_UNPACKING";
        public const string AFTER_UNPACKING = "AFTER_UNPACKING";
		/// <summary>
		/// The field name differs from its value, DURING_TRANSPORT.
		/// </summary>
		public const string MISC_TRANSPORT = "DURING_TRANSPORT";
	}
}
