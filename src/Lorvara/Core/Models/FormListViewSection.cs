/*
 * Holds one form list section: its items, plus title and footer strings that default to empty
 * rather than null.
 */
using System.Collections.Generic;
using Lorvara.Core.Models.Interfaces;
using Lorvara.Core.Cells;

namespace Lorvara.Core.Models
{
    public class FormListViewSection : ILorvaraListViewSection
    {
        public IEnumerable<ILorvaraListViewItem> DataSource { get; set; }
        public string SectionFooter { get; set; } = "";
        public string SectionTitle { get; set; } = "";
    }
}
