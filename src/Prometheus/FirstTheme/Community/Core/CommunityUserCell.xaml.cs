namespace Prometheus.FirstTheme.Community.Core
{
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CommunityUserCell : global::Xamarin.Forms.ViewCell
    {
        public CommunityUserCell()
        {
            InitializeComponent();
        }
    }
}
