/*
 * Shows an Evento in a list cell by setting the dot image from its preview whenever the binding
 * context changes. If the cast or the assignment throws, the dot gets a silver background instead.
 */
using System;
using Xamarin.Forms;
using Prometheus.Core.Entities;
using Valsaria.UI.Widgets;

namespace Prometheus.FirstTheme.Product.Core
{
    public partial class DateListViewCell : ViewCell
    {
        Evento evento { get; set; }

        public DateListViewCell()
        {
			InitializeComponent();

            this.BindingContextChanged += (sender, e) =>
            {
				try
				{
					if (BindingContext != null)
					{
						evento = (Evento)BindingContext;
						colouredDot.Source = evento.preview;
					}
				}
				catch (Exception ex)
				{
					colouredDot.BackgroundColor = Color.Silver;
				}
            };
        }
    }
}
