using System.Threading.Tasks;
using Xamarin.Forms;

namespace FormsVideoLibrary
{
    /// <summary>
    /// VideoPicker Interface to implement in concrete native mobile platform (Android, iOS, WindowsPhone)
    /// </summary>
    public interface IVideoPicker
    {
        /// <summary>
        /// abstract method to implement in mobile platform
        /// </summary>
        Task<string> GetVideoFileAsync();

    }
}
