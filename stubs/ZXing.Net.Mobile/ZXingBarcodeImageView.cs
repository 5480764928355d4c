// Stand-in of package ZXing.Net.Mobile (not served here) for the headless host: the barcode view encodes its value with ZXing.Net.
using Xamarin.Forms;
using ZXing.Common;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingBarcodeImageView : Image
    {
        public static readonly BindableProperty BarcodeValueProperty = BindableProperty.Create(nameof(BarcodeValue), typeof(string), typeof(ZXingBarcodeImageView), null,
            propertyChanged: (b, o, n) => ((ZXingBarcodeImageView)b).Encode());

        public string BarcodeValue
        {
            get => (string)GetValue(BarcodeValueProperty);
            set => SetValue(BarcodeValueProperty, value);
        }

        public BarcodeFormat BarcodeFormat { get; set; } = BarcodeFormat.QR_CODE;

        public EncodingOptions BarcodeOptions { get; set; } = new EncodingOptions { Width = 250, Height = 250 };

        /// <summary>The modules of the encoded barcode; a phone draws them as the image.</summary>
        public BitMatrix Matrix { get; private set; }

        void Encode() => Matrix = string.IsNullOrEmpty(BarcodeValue) ? null
            : new MultiFormatWriter().encode(BarcodeValue, BarcodeFormat, BarcodeOptions.Width, BarcodeOptions.Height, BarcodeOptions.Hints);
    }
}
