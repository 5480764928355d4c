/*
 * Small Xamarin.Forms controls: a list view that keeps a reference to its owning movement tab, and
 * an entry carrying a button text, a visibility flag and a click action.
 */
using System;
using Prometheus.Core.Entities;
using Xamarin.Forms;

namespace Prometheus.Admin.Customers.Core.Widgets
{
    public class MoovmentListView : ListView
    {
        public ShowMoovmentTab ParentTab { get; set; }
    }

    public class CustomButtonEntry : Entry
    {
        public Action ButtonClicked { get; set; }

        /// <summary>
        /// Public, so writing it directly skips MyPropertiesChanged, unlike ButtonText.
        /// </summary>
        public string _buttonText { get; set; } 
        public string ButtonText
        {
            get
            {
                return _buttonText;
            }
            set
            {
                _buttonText = value;
                // Both ButtonText and ShowButton raise MyPropertiesChanged on every set, even when
                // the value is unchanged.
                MyPropertiesChanged?.Invoke(this, new EventArgs());
            }

        } 

        bool _showButton { get; set; }
        public bool ShowButton
        {
            get
            {
                return _showButton;
            }
            set
            {
                _showButton = value;
                MyPropertiesChanged?.Invoke(this, new EventArgs());
            }
        }


        public EventHandler MyPropertiesChanged { get; set; }
    }
}
