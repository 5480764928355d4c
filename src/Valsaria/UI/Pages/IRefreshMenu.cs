/*
 * Exposes a single RefreshMenu call for menu holders.
 */
namespace Valsaria.UI.Pages
{
    public interface IRefreshMenu
    {
        void RefreshMenu();
    }
}
