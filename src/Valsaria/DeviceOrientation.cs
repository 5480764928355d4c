/**
 *  Device Orientation Enum
 */
using System;
namespace Valsaria
{
	public enum DeviceOrientation
	{
		/// <summary>
		/// Portrait is 0, so an unset value reads as Portrait.
		/// </summary>
		Portrait,
		Landscape
	}
}
