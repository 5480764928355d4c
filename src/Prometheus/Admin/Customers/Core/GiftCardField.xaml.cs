/*
 * Shows a gift card code obtained by scanning a QR code. Tapping anywhere on the layout pushes a
 * scanner page, and the scanned text is cut to its last path segment and stored in
 * SelectedGiftCard. That assignment raises GiftCardChanged, whose handler copies a non-null code
 * into Value and resets the title color. Value and Placeholder share the TextSpace label,
 * switching it between black text and silver italic hint text.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Forms;
using Prometheus.FirstTheme.User;
using Prometheus.Core;
using Prometheus.Product;
using Prometheus.Core.Utils;
using System.Net.Http;
using Prometheus.Navigation;
using Lorvara.Core.Models.Interfaces;

namespace Prometheus.Admin.Customers.Core
{
    public partial class GiftCardField : StackLayout, ITaggedField, ILorvaraValidableView
    {
        Boolean _isRequired;

        string _initialPlaceholder;

        string _placeholder;

        /// <summary>
        /// Written only through SelectedGiftCard, so every assignment, even of the same code,
        /// raises GiftCardChanged.
        /// </summary>
        string _selectedGiftCard { get; set; }
        public string SelectedGiftCard
        {
            get
            {
                return _selectedGiftCard;
            }
            set
            {
                _selectedGiftCard = value;
                GiftCardChanged?.Invoke(this, new EventArgs());

            }
        }

        public EventHandler GiftCardChanged { get; set; }

        public FieldType Type { get; set; } = FieldType.Other;

        public GiftCardField()
        {
            InitializeComponent();

            // Unless InitializeComponent already set a placeholder, this default is applied and,
            // being the first non-blank one, also becomes _initialPlaceholder.
            if (string.IsNullOrWhiteSpace(Placeholder))
            {
                this.Placeholder = "Inquadra";
            }

            var click = new TapGestureRecognizer();
            click.Tapped += (sender, e) =>
            {
                HandleQrCodeScann();
            };

            this.GestureRecognizers.Add(click);


            GiftCardChanged += (object sender, EventArgs e) =>
            {
                if (SelectedGiftCard != null)
                {
                    this.Value = SelectedGiftCard;
                    TitleLabelView.TextColor = Color.Gray;
                }
            };

            
        }

        private void HandleQrCodeScann()
        {
            var qroverlay = new QrCodeOverlay("Inquadra il QR-Code sulla Gift Card");

            QRScannerPage scanPage = new QRScannerPage(qroverlay)
            {
                BackgroundColor = Color.Black,
            };


            scanPage.OnScanResult += (result) =>
            {
                // The page pop and label update are marshalled to the main thread, while
                // IsScanning is cleared at once without waiting for them.
                Device.BeginInvokeOnMainThread(() =>
                {
                    ControllerPage.PopBack(true);


                    string card_code = GetCodeByUrl(result.Text);
                    SelectedGiftCard = card_code;
                });


                scanPage.IsScanning = false;

            };

            // Stops the overlay's progression whenever the scanner page goes away, after a scan or
            // when the user backs out.
            scanPage.Disappearing += (object sender2, EventArgs e2) =>
            {
                qroverlay.AbortProgression = true;
            };

            ControllerPage.PushNewPage(scanPage);
        }

        private string GetCodeByUrl(string url)
        {
            string card_code = null;
            if (!string.IsNullOrWhiteSpace(url))
            {
                string[] array = url.Split('/');
                if (array != null && array.Length > 0)
                {
                    card_code = array[array.Length - 1];
                }
            }
            return card_code;
        }

        public Boolean IsRequired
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

        public string Tag { get; set; }

        public string Title
        {
            get
            {
                return this.TitleLabelView.Text;
            }
            set
            {
                this.TitleLabelView.Text = value;
            }
        }

        public string Value
        {
            get
            {
                // Text equal to the placeholder counts as empty, so the hint never comes out as a
                // value.
                if (!string.IsNullOrWhiteSpace(this.TextSpace.Text))
                {
                    if (this.TextSpace.Text != this.Placeholder)
                    {
                        return this.TextSpace.Text;
                    } else
                    {
                        return "";
                    }
                }
                else
                {
                    return "";
                }
            }
            set
            {
                if (!string.IsNullOrWhiteSpace(value))
                {

                    // Placeholder is cleared first because its setter rewrites TextSpace with hint
                    // styling, which the next lines then override.
                    this.Placeholder = "";
                    this.TextSpace.FontSize = 16;
                    this.TextSpace.Text = value;
                    this.TextSpace.TextColor = Color.Black;
                    this.TextSpace.FontAttributes = FontAttributes.None;


                }
                else
                {
                    // A blank value brings back the first placeholder ever shown.
                    this.Placeholder = _initialPlaceholder;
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
                this.TextSpace.Text = value;
                this.TextSpace.TextColor = Color.Silver;
                this.TextSpace.FontAttributes = FontAttributes.Italic;

                // Only the first non-blank placeholder is kept, so clearing it in the Value setter
                // does not lose the one to restore.
                if (string.IsNullOrWhiteSpace(_initialPlaceholder))
                {
                    _initialPlaceholder = _placeholder;
                }
            }
        }

        public event EventHandler<OnValueChangedEventArgs> OnValueChanged;

        public bool IsValueValid()
        {
            // Checks only SelectedGiftCard, not the label text, and colors the title maroon when
            // it is null.
            if (this.SelectedGiftCard == null)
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
