using System;
using Xamarin.Forms;

namespace Prometheus.Admin.Reservation.Core
{
    /// <summary>
    /// A switch that tells the user's taps apart from changes made in code: setting
    /// ToggledStateFromCode moves the switch without raising UserToggled.
    /// </summary>
    public class ExtendedSwitch : Switch
    {
        bool _fromCode;

        public event EventHandler<ToggledEventArgs> UserToggled;

        public bool ToggledStateFromCode
        {
            get { return IsToggled; }
            set
            {
                _fromCode = true;
                IsToggled = value;
                _fromCode = false;
            }
        }

        public ExtendedSwitch()
        {
            Toggled += (sender, e) =>
            {
                if (!_fromCode)
                    UserToggled?.Invoke(this, e);
            };
        }
    }
}
