/*
 * Hosts a camera view that scans QR codes only and hands each result to the OnScanResult delegate.
 * OnAppearing waits 100 ms, then builds the scanner on the first appearance; later appearances
 * only restart scanning. An optional QrCodeOverlay sits over the camera, and its ten-second
 * countdown starts when scanning starts. If the countdown finishes first, the overlay pops the
 * page. OnScanResult must be set before a code is read, because the scan handler calls it
 * directly.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using Valsaria.Utils;
using Valsaria.UI.Pages;
using System.Threading.Tasks;
using Valsaria.UI.Themes;

namespace Prometheus.Product
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class QRScannerPage : LoadingPage
    {
        QrCodeOverlay _overlay { get; set; }
        ZXingScannerView scanView { get; set; }
        /// <summary>
        /// Until LoadScanner creates the view, this reads false and writes are ignored.
        /// </summary>
        public bool IsScanning
        {
            get
            {
                return (scanView != null && scanView.IsScanning);
            }
            set
            {
                if (scanView != null)
                {
                    scanView.IsScanning = value;
                }
            }
        }

        public bool isModal { get; set; }
        public System.EventHandler OnModalClosed { get; set; }
        public ZXing.Net.Mobile.Forms.ZXingScannerPage.ScanResultDelegate OnScanResult { get; set; }

        public QRScannerPage(QrCodeOverlay overlay = null)
        {
            InitializeComponent();
            // With no overlay, OverlayView keeps whatever content it already has.
            if(overlay!=null){
                OverlayView.Content=overlay;
            }
            _overlay = overlay;
        }

        public void LoadScanner(){
            // Uses the back camera only, with no auto-rotation, no TryHarder and QR_CODE as the
            // only format.
            var opt =new ZXing.Mobile.MobileBarcodeScanningOptions{AutoRotate = false,UseFrontCameraIfAvailable = false,TryHarder = false,PossibleFormats = new System.Collections.Generic.List<ZXing.BarcodeFormat>{ZXing.BarcodeFormat.QR_CODE}};
            scanView = new ZXingScannerView { Options = opt };
            scanView.BackgroundColor = base.BackgroundColor;

            scanView.OnScanResult += (result) =>
            {
                // Scanning stops before the delegate runs, so no further codes are reported while
                // the result is handled. Setting IsScanning or returning to the page restarts it.
                scanView.IsScanning = false;
                OnScanResult(result);
            };

            // The view is placed in the page before scanning is switched on.
            ScannerContentView.Content = scanView;
            scanView.IsScanning =true;
            // The countdown starts only the first time the view is built, because later
            // appearances return before LoadScanner.
            if(_overlay!=null)
                _overlay.ChangeProgress();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Waits 100 ms after the page appears, then creates the scanner view the first time
            // and resumes scanning on later appearances.
            await System.Threading.Tasks.Task.Delay(100);
            if (scanView != null)
            {
                scanView.IsScanning = true;
                return;
            }
            LoadScanner();
        }

    }

}
