/*
 * String codes for positions and compass directions, plus DOC.
 */
namespace GarroVia.Models
{
	public static class PositionStatus
	{
		public const string FRONT = "FRONT";
        public const string LEFT = "LEFT";
        public const string RIGHT = "RIGHT";
        public const string BACK = "BACK";
        /// <summary>
        /// UP and DOWN hold TOP and BOTTOM, so the stored value differs from the field name.
        /// </summary>
        public const string UP = "TOP";
        public const string DOWN = "BOTTOM";
        public const string DOC = "DOC";
        public const string NORTH = "NORTH";
        public const string SOUTH = "SOUTH";
        public const string EAST = "EAST";
        public const string WEST = "WEST";
	}
}
