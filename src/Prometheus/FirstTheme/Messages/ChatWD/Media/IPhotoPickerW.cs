/*
 * Chooses a picture and returns it asynchronously as a byte array.
 */
using System.Threading.Tasks;

namespace Prometheus.FirstTheme.Messages.ChatWD.Media
{
    public interface IPhotoPickerW
    {
        Task<byte[]> ChoosePic();
    }
}
