namespace Prometheus.UI.Forms {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("UI\\Forms\\XFTaggedMultiPicker.xaml")]
    public partial class XFTaggedMultiPicker : global::Xamarin.Forms.StackLayout, global::Valsaria.UI.Forms.ITaggedField {
        
        private global::Xamarin.Forms.StackLayout TitleContainer;
        
        private global::Prometheus.UI.Widgets.PLabel TitleLabelView;
        
        private global::Xamarin.Forms.Frame TappableArea;
        
        private global::Prometheus.UI.Widgets.PLabel TextSpace;
        
        private global::Prometheus.UI.Widgets.PLabel RequiredLabelView;
        
        private global::Xamarin.Forms.StackLayout Separator;
        
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(XFTaggedMultiPicker));
            TitleContainer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "TitleContainer");
            TitleLabelView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Prometheus.UI.Widgets.PLabel>(this, "TitleLabelView");
            TappableArea = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Frame>(this, "TappableArea");
            TextSpace = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Prometheus.UI.Widgets.PLabel>(this, "TextSpace");
            RequiredLabelView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Prometheus.UI.Widgets.PLabel>(this, "RequiredLabelView");
            Separator = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Separator");
        }
    }
}
