/*
 * A search list item that exposes a read-only IsLoader flag.
 */
namespace Valsaria.UI.Pages.Core
{
    public interface ISearchableItem
    {
		bool IsLoader { get; }
    }
}
