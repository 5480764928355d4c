/*
 * Marks a page whose content can be reloaded through Refresh.
 */
namespace Valsaria.UI.Pages
{
    public interface IRefreshablePage
    {
        void Refresh();
    }
}
