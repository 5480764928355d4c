/*
 * Opens a map pin either by address, or by coordinates and a label.
 */
namespace Valsaria.Services
{
    public interface IUrlSchemeManager
    {
        void OpenMapPin(string address);
        void OpenMapPin(double lat, double lng, string mapPinLabel);
    }
}
