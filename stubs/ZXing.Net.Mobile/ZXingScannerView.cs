// Stand-in of package ZXing.Net.Mobile (not served here) for the headless host.
using System.Collections.Generic;
using Xamarin.Forms;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public bool? AutoRotate { get; set; }
        public bool? UseFrontCameraIfAvailable { get; set; }
        public bool? TryHarder { get; set; }
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        public delegate void ScanResultDelegate(Result result);
    }

    // Headless: no camera; the host hands in the decoded text through RaiseScanResult while scanning.
    public class ZXingScannerView : View
    {
        public delegate void ScanResultDelegate(Result result);
        public event ScanResultDelegate OnScanResult;

        public static readonly BindableProperty OptionsProperty =
            BindableProperty.Create(nameof(Options), typeof(ZXing.Mobile.MobileBarcodeScanningOptions), typeof(ZXingScannerView));

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);

        public ZXing.Mobile.MobileBarcodeScanningOptions Options
        {
            get => (ZXing.Mobile.MobileBarcodeScanningOptions)GetValue(OptionsProperty);
            set => SetValue(OptionsProperty, value);
        }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool RaiseScanResult(Result result)
        {
            if (!IsScanning) return false;
            var formats = Options?.PossibleFormats;
            if (formats != null && formats.Count > 0 && !formats.Contains(result.BarcodeFormat)) return false;
            OnScanResult?.Invoke(result);
            return true;
        }

        /// <summary>
        /// Text handed in this way always counts as a QR code, so Options whose PossibleFormats
        /// lack QR_CODE refuse it.
        /// </summary>
        public bool RaiseScanResult(string text) => RaiseScanResult(new Result(text, null, null, BarcodeFormat.QR_CODE));
    }
}
