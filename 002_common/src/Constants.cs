/*
 * Integer constants 0, 1 and 2, used as enum values and array indices.
 */
namespace common
{
	static class Constants
	{
		public const int ZERO = 0;
		public const int ONE = 1;
		public const int TWO = 2;
	}
}
