/*
 * List item with a replaceable SelectionChanged delegate that cells use to repaint.
 */
using System;
using Valsaria.UI.Forms.Core;

namespace Prometheus.UI.Forms.Core
{
	public class XFSelectableListItem : SelectableListItem
	{
		public XFSelectableListItem()
		{
		}

		public EventHandler SelectionChanged { get; set; }
	}
}
