/*
 * Groups list items into a section with a title and a footer. DataSource is any enumerable of
 * items.
 */
using System;
using System.Collections.Generic;

namespace Lorvara.Core.Models.Interfaces
{
    public interface ILorvaraListViewSection
    {
        IEnumerable<ILorvaraListViewItem> DataSource { get; set; }

        String SectionTitle { get; set; }

        String SectionFooter { get; set; }
    }
}
