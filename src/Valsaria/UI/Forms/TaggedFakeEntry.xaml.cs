/*
 * Shows a tappable label styled like an entry; tapping it raises OnClicked with null args while
 * the control is enabled. Setting Value shows the text in black, or falls back to the placeholder
 * in gray when the value is blank.
 */
using System;
using Valsaria.UI.Widgets;
using Valsaria.EventsArgs;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Forms
{
    public partial class TaggedFakeEntry : StackLayout, ITaggedField
    {
		public event EventHandler OnClicked;
		public event EventHandler<OnValueChangedEventArgs> OnValueChanged;
		
		bool _isRequired;
		public bool IsRequired { get { return _isRequired; } set { _isRequired = value; this.RequiredLabelView.IsVisible = value; } }
		
		public string Tag { get; set; }
		/// <summary>
		/// Get-only and never assigned here, so it stays at the default FieldType value.
		/// </summary>
		public FieldType Type { get; }

		string _value;
		/// <summary>
		/// OnValueChanged fires before the value is stored, and on every assignment, even when the
		/// value is unchanged.
		/// </summary>
		public string Value { get { return _value; } set { OnValueChanged?.Invoke(this, new OnValueChangedEventArgs() { OldValue = _value, NewValue = value }); _value = value; if (!String.IsNullOrWhiteSpace(value)) { FieldLabelView.Text = value; FieldLabelView.TextColor = Color.Black; } else { Placeholder = _placeholder; } } }

		public string Title { get { return TitleLabelView.Text; } set { TitleLabelView.Text = value; TitleContainer.IsVisible = !String.IsNullOrWhiteSpace(value); } }

		string _placeholder;
		public string Placeholder { get { return _placeholder; } set { _placeholder = value; if (String.IsNullOrWhiteSpace(this._value)) { FieldLabelView.Text = value; FieldLabelView.TextColor = Color.Gray; } } }

		public TaggedFakeEntry()
		{
			_value = "";
			_placeholder = "";
			InitializeComponent ();
            // Runs after InitializeComponent because the setter touches RequiredLabelView; fields
            // start out required.
            IsRequired = true;
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += (sender, args) =>
            {
                if (this.OnClicked != null && this.IsEnabled!=false)
                {
                    this.OnClicked.Invoke(this, null);
                }
			};
			this.FieldLabelView.GestureRecognizers.Add(tapGestureRecognizer);
		}
    }
}
