/*
 * Agree/decline popup that shows the given disclaimer text as its message.
 */
using Prometheus.FirstTheme.Popups;

namespace Prometheus.FirstTheme.User.Popups
{
    public class DisclaimerPopup : AgreeDeclinePopup
    {
        public DisclaimerPopup(string disclaimer) : base()
        {
            Text = disclaimer;
        }
    }
}
