/*
 * Location arguments with settable lat and lng doubles.
 */
namespace Valsaria.Utils
{
	public interface ILocationEventArgs
	{
       double lat { get; set; }

        double lng { get; set; }
	}
}
