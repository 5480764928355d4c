/*
 * Wraps a switch with disclaimer and label text. The switch's on and enabled states are exposed as
 * properties, and its Toggled event is forwarded through the Toggled handler property with this
 * view as the sender.
 */
using System;
using Xamarin.Forms;

namespace Prometheus.FirstTheme.Product.Core
{
	public partial class NotifyPriceChangeView : ContentView
    {
        public bool IsToggled {
            get
            {
                return NotifySwitch.IsToggled;
            }
            set
            {
                NotifySwitch.IsToggled = value;
            }
        }

        public bool SwitchIsEnabled
        {
            get
            {
                return NotifySwitch.IsEnabled;
            }
            set
            {
                NotifySwitch.IsEnabled = value;
            }
        }

        public EventHandler<ToggledEventArgs> Toggled { get; set; }

        public NotifyPriceChangeView()
        {
            InitializeComponent();

            NotifyDisclaimer.Text = "Nel carrello hai dei prodotti il cui prezzo potrebbe cambiare.";

            NotifyLabel.Text = "Tienimi aggiornato se il prezzo cambia.";

            // The handler is read when the switch toggles, so a Toggled assigned after
            // construction still receives events; the original args are passed through.
            NotifySwitch.Toggled += (sender,args) => {
                if(Toggled != null)
                {
                    Toggled.Invoke(this, args);
                }
                
            };

        }
    }
}
