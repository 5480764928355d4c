/*
 * Picks list templates for search rows. Items flagged IsLoader, such as LoaderSearchItem, get the
 * loader template, and other ISearchableItem values get the result template. Subclasses supply
 * both templates.
 */
using Xamarin.Forms;
namespace Valsaria.UI.Pages.Core
{
	public class LoaderSearchItem : ISearchableItem
	{
		public bool IsLoader
		{
			get
			{
				return true;
			}
		}
		public string FormattedText
		{
			get
			{
				return null;
			}
		}
	}
	public abstract class SearchDataTemplateSelector : DataTemplateSelector
	{
		override protected DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			var searchableItem = item as ISearchableItem;
			if (searchableItem != null)
			{
				if (searchableItem.IsLoader)
				{
					return GetLoaderDataTemplate(searchableItem, container);
				}

				return GetResultDataTemplate(searchableItem, container);
			}

			// Items that are not ISearchableItem get no template.
			return null;
		}

		protected abstract DataTemplate GetLoaderDataTemplate(ISearchableItem searchableItem, BindableObject container);
		protected abstract DataTemplate GetResultDataTemplate(ISearchableItem searchableItem, BindableObject container);
	}
}
