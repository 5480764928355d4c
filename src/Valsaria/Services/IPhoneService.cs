using System.Runtime.CompilerServices;

namespace Valsaria.Services
{
	/// <summary>
	/// IPhoneService Interface
	/// Interact with device's phone application
	/// </summary>
	public interface IPhoneService
	{
		#region Properties
		/// <summary>
		/// Gets name of the cellular provider's for the first radio module that has been installed
		/// </summary>
		string CellularProvider { get; }

		/// <summary>
		/// Gets a value indicating whether the phone will use cellular data when it is required and a WI-FI hotspot is not available
		/// </summary>
		bool? IsCellularDataEnabled { get; }

		/// <summary>
		/// Gets a value indicating whether the device is considered "roaming" on the current cellular network.
		/// </summary>
		bool? IsCellularDataRoamingEnabled { get; }
		
		/// <summary>
		/// Gets a value indicating whether the network interface for the device is connected and can communicate with external resources.
		/// </summary>
		bool? IsNetworkAvailable { get; }

		/// <summary>
		/// Gets the Integrated Circuit Card Identifier.                     
		/// </summary>
		string ICC { get; }

		/// <summary>
		/// Gets the Mobile Country Code
		/// </summary>
		string MCC { get; }

		/// <summary>
		/// Gets the Mobile Network Code
		/// </summary>
		string MNC { get; }

		/// <summary>
		/// Gets a value indicating whether this Phone is able to send sms or not
		/// </summary>
		bool CanSendSMS { get; }

        #endregion


        #region Methods

        /// <summary>
        /// Dial the specified number on the phone
        /// </summary>
        /// <param name="number">Phone number to dial</param>
        void DialNumber(string number);

        /// <summary>
        /// Initializes the composition of an sms with the given objects
        /// </summary>
        /// <param name="to">The phone number you want to send the SMS to</param>
        /// <param name="body">The text of the SMS</param>
        void SendSMS(string to, string body);

        #endregion

    }
}
