/*
 * A form field that shows the chosen operators as text and opens a selection page when tapped. The
 * tap passes the operator list and this picker to SelOperatori, and setting selectedOperatori
 * rewrites Value from the users marked is_selected. Value and Placeholder share the TextSpace
 * label, so placeholder text is told apart from a real value by comparing the two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvara.Core.Models.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Forms;

namespace Prometheus.Admin.Reservation.Core {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaggedOperatorePicker : StackLayout, ITaggedField, ILorvaraValidableView {
        private bool _isRequired;
        private String _initialPlaceholder;
        private String _placeholder;
        public List<ReservationUser> operatori { get; set; }
        /// <summary>
        /// Both getter and setter use operatori. Value is rebuilt only for a non-empty list, from
        /// the CellTitle of each selected user with a non-blank title, one per line: two selected
        /// users titled A and B give "A\nB". A null or empty list leaves the shown Value as it was.
        /// </summary>
        public List<ReservationUser> selectedOperatori { get => operatori; set {
                operatori = value;
                EventHandler handler = OperatoreChanged;
                if (handler != null && operatori != null && operatori.Count > 0) {
                    List<string> options = new List<string>();
                    foreach (ReservationUser utente in operatori) {
                        if(!string.IsNullOrWhiteSpace(utente.CellTitle) && utente.is_selected) {
                            String option = utente.CellTitle;
                            options.Add(option);
                        }
                    }
                    Value = string.Join("\n", options);
                }
            }
        }
        public EventHandler OperatoreChanged { get; set; }
        public FieldType Type { get; set; } = FieldType.Other;

        public TaggedOperatorePicker() {
            this.InitializeComponent();
            if (string.IsNullOrWhiteSpace(Placeholder)) {
                Placeholder = "Seleziona";
            }
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (sender, e) => {
                UtilityPages.SelOperatori _selOperatori = new UtilityPages.SelOperatori(null, this.operatori, "", this);
                global::Prometheus.Navigation.ControllerPage.PushNewPage(_selOperatori);
            };
            GestureRecognizers.Add(tapGestureRecognizer);

            Refresh();
            // This empty handler makes OperatoreChanged non-null, which the selectedOperatori
            // setter needs before it updates Value.
            OperatoreChanged += (sender, e) => {
            };
        }
        public void Refresh() {
        }
        public bool IsRequired {
            get {
                return _isRequired;
            } set {
                _isRequired = value;
            }
        }
        public string Tag { get; set; }
        public String Title {
            get {
                return TitleLabelView.Text;
            }set {
                TitleLabelView.Text = value;
            }
        }
        public String Value {
            get {
                // Returns empty when the label is blank or still shows the placeholder text.
                if (!string.IsNullOrWhiteSpace(TextSpace.Text)) {
                    if (TextSpace.Text != Placeholder) {
                        return TextSpace.Text;
                    } else {
                        return "";
                    }
                } else {
                    return "";
                }
            }
            set {
                // A real value first clears Placeholder, which restyles the label as a
                // placeholder, and then writes the text in black upright. A blank value brings
                // back the first non-blank placeholder.
                if (!String.IsNullOrWhiteSpace(value)) {
                    Placeholder = "";
                    TextSpace.FontSize = 16;
                    TextSpace.Text = value;
                    TextSpace.TextColor = Color.Black;
                    TextSpace.FontAttributes = FontAttributes.None;
                } else {
                    Placeholder = _initialPlaceholder;
                }
            }
        }
        public String Placeholder {
            get {
                return _placeholder;
            }set {
                // Each set writes the text into the label in silver italic. The first non-blank
                // value is kept as _initialPlaceholder for Value to restore, and later sets don't
                // change it.
                _placeholder = value;
                TextSpace.Text = value;
                TextSpace.TextColor = Color.Silver;
                TextSpace.FontAttributes = FontAttributes.Italic;
                if (String.IsNullOrWhiteSpace(_initialPlaceholder)) {
                    _initialPlaceholder = _placeholder;
                }
            }
        }
        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;
        public bool IsValueValid() {
            // Always true, whatever IsRequired holds.
            return true;
        }
    }
}
