/*
 * A page that exposes a settable IsLoading flag.
 */
namespace Valsaria.UI.Pages
{
    public interface ILoadingPage
    {
        bool IsLoading { get; set; }
    }
}
