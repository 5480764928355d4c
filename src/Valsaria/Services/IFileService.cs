using System;
using System.Runtime.CompilerServices;

namespace Valsaria.Services
{
	/// <summary>
	/// IFileService Interface
	/// </summary>
	[Obsolete]
	public interface IFileService
	{
		/// <summary>
		/// This methods downloads and opens the file at the given URL if the extension and MIMEType match a known type
		/// </summary>
		/// <param name="url">The URL of the file to download</param>
		void OpenFile(string url);

		/// <summary>
		/// Open the maps installed on the device (if one maps app is installed)
		/// and show a pin at the given coordinates with the given label
		/// </summary>
		/// <param name="lat">The pin's latitude</param>
		/// <param name="lng">The pin's longitude</param>
		/// <param name="mapPinLabel">The mapPin's label</param>
		void OpenMapPin(double lat, double lng, string mapPinLabel);
    }
}
