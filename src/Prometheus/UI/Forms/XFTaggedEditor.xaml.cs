/*
 * Wraps a multi-line editor as a tagged form field with an optional title row and a required
 * marker. Its Value is the editor text and is never null. Each text change is reported through
 * OnValueChanged with the previous and current text.
 */
using System;
using Xamarin.Forms;
using Valsaria.UI.Forms;

namespace Prometheus.UI.Forms
{
    public partial class XFTaggedEditor : StackLayout,ITaggedField
    {
       public Color BackgroundColor
       {
           get => base.BackgroundColor;
           set
           {
               base.BackgroundColor = value;
               Editor.BackgroundColor = value;
           } 
       }
       
        public Color TextColor
        {
            get => Editor.TextColor;
            set => Editor.TextColor = value;
        }

        public Color PlaceholderColor
        {
            get => Editor.PlaceholderColor;
            set
            {
                TitleLabelView.TextColor = value;
                Editor.PlaceholderColor = value;
            }
        }

        bool _isRequired;
        /// <summary>
        /// The required marker follows IsRequired alone, not the enabled state. The constructor
        /// sets it to true, so editors start out required.
        /// </summary>
        public bool IsRequired
        {
            get => _isRequired;
            set
            {
                _isRequired = value;
                RequiredLabelView.IsVisible = value;
            }
        }

        /// <summary>
        /// Enables only the inner editor and leaves the title and marker unchanged.
        /// </summary>
        public bool IsEnabled
        {
            get => Editor.IsEnabled;
            set => Editor.IsEnabled = value;
        }
        
        public string Tag { get; set; }
        public FieldType Type { get; set; }

        public string Value
        {
            get => Editor.Text != null ? Editor.Text : "";
            set => Editor.Text = value;
        }

        public string Title
        {
            get => TitleLabelView.Text;
            set
            {
                TitleLabelView.Text = value;
                TitleContainer.IsVisible = !String.IsNullOrWhiteSpace(value);
            } 
        }
        public double FontSize
        {
            get => Editor.FontSize;
            set => Editor.FontSize = value;
        }

        /// <summary>
        /// Reads the rendered Height but writes HeightRequest, so the getter reflects a new request
        /// only after layout has run.
        /// </summary>
        public double EditorHeight
        {
            get => Editor.Height;
            set => Editor.HeightRequest = value;
        }

        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;
        
        /// <summary>
        /// Starts empty, matching the getter's null-to-empty rule, so the first change reports
        /// OldValue as an empty string.
        /// </summary>
        string _lastValue = "";

        public XFTaggedEditor()
        {
            InitializeComponent();
            IsRequired = true;
            Editor.TextChanged += (sender, args) =>
            {
                OnValueChanged?.Invoke(this, new OnValueChangedEventArgs()
                {
                    OldValue = _lastValue,
                    NewValue = Value
                });
                _lastValue = Value;
            };
        }
    }
}
