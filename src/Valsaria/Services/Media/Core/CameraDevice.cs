/*
 * Chooses the rear (0) or the front (1) camera for media capture.
 */
namespace Valsaria.Services.Media.Core
{
    public enum CameraDevice
    {
        Rear,
        Front
    }
}
