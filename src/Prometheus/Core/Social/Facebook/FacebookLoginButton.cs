using System.Windows.Input;
using Xamarin.Forms;

namespace Prometheus.Core.Social.Facebook
{
    /// <summary>
    /// Facebook's own login button, drawn by the platform renderer. OnSuccess runs with the access
    /// token, OnError with the error message and OnCancel with no parameter.
    /// </summary>
    public class FacebookLoginButton : View
    {
        public string[] Permissions { get; set; }

        public ICommand OnSuccess { get; set; }

        public ICommand OnError { get; set; }

        public ICommand OnCancel { get; set; }
    }
}
