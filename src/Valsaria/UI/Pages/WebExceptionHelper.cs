/*
 * An interface with a single method, ShowCourtesyPage.
 */
namespace Valsaria.UI.Pages
{
    public interface WebExceptionHelper
    {
        void ShowCourtesyPage();
    }
}
