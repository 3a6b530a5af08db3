// Stand-in for the maker's shared utility library (namespace ElralinUtil), which is not to be had:
// only the members that TelbeDor calls.
using System;

namespace ElralinUtil
{
	/// <summary>
	/// Status codes returned by the library's calls.
	/// </summary>
	public enum StatusValue
	{
		SUCCESS = 0
	}

	/// <summary>
	/// Plane geometry used by the norm calculations.
	/// </summary>
	public static class DxaMath
	{
		/// <summary>the y at x on the straight line through (x1, y1) and (x2, y2)</summary>
		public static double YValueOnLine(double x1, double y1, double x2, double y2, double x)
		{
			return y1 + (y2 - y1) * (x - x1) / (x2 - x1);
		}
	}
}
