namespace Prometheus.UI.Forms {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("UI\\Forms\\XFTaggedPicker.xaml")]
    public partial class XFTaggedPicker : global::Xamarin.Forms.StackLayout, global::Valsaria.UI.Forms.ITaggedField, global::Valsaria.UI.Forms.IUndoableField {
        
        private global::Xamarin.Forms.StackLayout TitleContainer;
        
        private global::Prometheus.UI.Widgets.PLabel TitleLabelView;
        
        private global::Prometheus.UI.Widgets.PPicker PickerView;
        
        private global::Prometheus.UI.Widgets.PLabel RequiredLabelView;
        
        private global::Xamarin.Forms.StackLayout Separator;
        
        private void InitializeComponent() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(XFTaggedPicker));
            TitleContainer = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "TitleContainer");
            TitleLabelView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Prometheus.UI.Widgets.PLabel>(this, "TitleLabelView");
            PickerView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Prometheus.UI.Widgets.PPicker>(this, "PickerView");
            RequiredLabelView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Prometheus.UI.Widgets.PLabel>(this, "RequiredLabelView");
            Separator = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(this, "Separator");
        }
    }
}
