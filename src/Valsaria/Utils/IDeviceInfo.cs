using System.Runtime.CompilerServices;

namespace Valsaria.Utils
{
	/// <summary>
	/// IDeviceInfo Interface
	/// </summary>
	public interface IDeviceInfo
	{
		/// <summary>
		/// Gets the system version.
		/// </summary>
		/// <value>The system version.</value>
		string SystemVersion { get; }

		/// <summary>
		/// Gets the device OS.
		/// </summary>
		/// <value>The device OS.</value>
		string DeviceOs { get; }

		/// <summary>
		/// Gets the device UUID.
		/// </summary>
		/// <value>The device UUID.</value>
		string DeviceUuid { get; }

		/// <summary>
		/// Gets the application version.
		/// </summary>
		/// <value>The application version.</value>
		string ApplicationVersion { get; }

		/// <summary>
		/// Gets the screen width.
		/// </summary>
		/// <value>The screen width.</value>
		int ScreenWidth { get; }

		/// <summary>
		/// Gets the screen height.
		/// </summary>
		/// <value>The screen height.</value>
		int ScreenHeight { get; }

		/// <summary>
		/// Gets the OS version.
		/// </summary>
		/// <value>The OS version.</value>
		string OSVersion { get; }  
	}
}
