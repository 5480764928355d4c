/*
 * A tappable field for choosing a customer. Tapping it opens a customer list page that receives
 * this picker. Setting selectedCliente or selectedFiglio raises CustomerChanged, and the handler
 * added in the constructor then writes that customer's CellTitle into the field. Value and
 * Placeholder share the same label, told apart by text color and style, and the Value getter
 * returns an empty string while the placeholder is showing.
 */
using System;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;
using Valsaria.UI.Forms;
using Valsaria.Utils;

namespace Prometheus.Admin.Reservation.Core
{
	public partial class TaggedCustomerPicker : StackLayout, ITaggedField, ILorvaraValidableView
	{
		/// <summary>
		/// Copied onto the list page each time the picker is tapped.
		/// </summary>
		public bool ShowOnlyGestioneCredito { get; set; }

		Customers.Clienti _selectedCliente { get; set; }
		/// <summary>
		/// Every assignment raises CustomerChanged, including assigning null or the same customer
		/// again.
		/// </summary>
		public Customers.Clienti selectedCliente
		{
			get
			{
				return _selectedCliente;
			}
			set
			{
				_selectedCliente = value;
				// Fire the CustomerChanged event
				if (CustomerChanged != null)
					CustomerChanged(this, EventArgs.Empty);
			}
		}

		Customers.Clienti _selectedFiglio { get; set; }
		public Customers.Clienti selectedFiglio
		{
			get
			{
				return _selectedFiglio;
			}
			set
			{
				_selectedFiglio = value;
				// Fire the CustomerChanged event
				if (CustomerChanged != null)
					CustomerChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// CustomerChanged is a settable delegate property rather than an event, so assigning it
		/// replaces the handler the constructor added.
		/// </summary>
		public EventHandler CustomerChanged { get; set; }
		public FieldType Type { get; set; } = FieldType.Other;
		bool _isRequired = false;

		string _initialPlaceholder;
		string _placeholder;

		public TaggedCustomerPicker()
		{
			InitializeComponent();

			// Placeholder is still null at this point, so "Seleziona" is set and also recorded as
			// _initialPlaceholder.
			if (String.IsNullOrWhiteSpace(Placeholder))
				Placeholder = "Seleziona";
				
			var tapGesture = new TapGestureRecognizer();
			tapGesture.Tapped += delegate {
				var page = new Customers.CustomerListPage(this);
				page.ShowOnlyGestioneCredito = ShowOnlyGestioneCredito;
				global::Prometheus.Navigation.ControllerPage.PushNewPage(page);
			};
			this.GestureRecognizers.Add(tapGesture);

			CustomerChanged += delegate(object sender, EventArgs e)
			{
				// When selectedFiglio is set, its title is shown instead of selectedCliente's.
				// When both are null, the displayed text is left as it is.
				if (selectedFiglio != null)
				{
					Value = selectedFiglio.CellTitle;
					TitleLabelView.TextColor = Color.Gray;
				}
				else if (selectedCliente != null)
				{
					Value = selectedCliente.CellTitle;
					TitleLabelView.TextColor = Color.Gray;
				}
			};
		}

		#region View Mirroring

		public bool IsRequired
		{
			get
			{
				return _isRequired;
			}
			set
			{
				_isRequired = value;
			}
		}

		public string Tag
		{
			get;
			set;
		}

		public string Title
		{
			get
			{
				return TitleLabelView.Text;
			}
			set
			{
				TitleLabelView.Text = value;
			}
		}

		public string Value
		{
			get
			{
				// Text equal to the placeholder counts as no value, so this returns "" instead.
				if (!string.IsNullOrWhiteSpace(TextSpace.Text))
					if (TextSpace.Text != Placeholder)
						return TextSpace.Text;
					else
						return "";
				else
					return "";
			}
			set
			{
				if (!String.IsNullOrWhiteSpace(value))
				{
					Placeholder = ""; // Will be overriden after in this method. Calling this second setter fixes a bug about text color
					TextSpace.FontSize = 16;
					TextSpace.Text = value;
					TextSpace.TextColor = Color.Black;
					TextSpace.FontAttributes = FontAttributes.None;
				}
				else
				{
					// A blank value restores the first non-blank placeholder rather than the
					// current one, which may be "".
					Placeholder = _initialPlaceholder;
				}
			}
		}

		public string Placeholder
		{
			get
			{
				return _placeholder;
			}
			set
			{
				_placeholder = value;
				TextSpace.Text = value;
				TextSpace.TextColor = Color.Silver;
				TextSpace.FontAttributes = FontAttributes.Italic;
				// Only the first non-blank placeholder is kept, so the "" set from Value does not
				// overwrite it.
				if (String.IsNullOrWhiteSpace(_initialPlaceholder))
					_initialPlaceholder = _placeholder;
			}
		}

		bool ITaggedField.IsEnabled
		{
			get
			{
				return base.IsEnabled;
			}
			set
			{
				base.IsEnabled = value;
			}
		}

		Color ITaggedField.BackgroundColor
		{
			get { return base.BackgroundColor; }
			set
			{
				base.BackgroundColor = value;
			}
		}

		public event EventHandler<OnValueChangedEventArgs> OnValueChanged;

		#endregion

		/// <summary>
		/// Only selectedCliente is checked; a selectedFiglio alone does not make the field valid. A
		/// failed check colors the title maroon, and a passed check turns it gray again.
		/// </summary>
		public bool IsValueValid()
		{
			if (selectedCliente == null)
			{
				TitleLabelView.TextColor = Color.Maroon;
				return false;
			}
			else
			{
				TitleLabelView.TextColor = Color.Gray;
				return true;
			}
		}

	}
}
