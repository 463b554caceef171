/*
 * Integer status codes for an object, from 0 to 4, where 0 marks a newly created object.
 */
namespace GarroVia.Models
{
	public static class ObjetStatus
	{
        public const int EMPTY = 0; //Created
        public const int SECURED = 1;
        public const int APPRAISING = 2;
        public const int APPRAISED = 3;
        public const int INSURANCE_CLAIM = 4;
	}
}
