/*
 * Builds a tappable preview tile for a Document. The title label shows the document's title, or
 * the localised "Untitled", after a leading space. The icon is chosen from the file name's
 * extension, and a tap opens the file's absolute path through the platform file service.
 */
using System;
using Prometheus.FirstTheme.Resources;
using Xamarin.Forms;
using Valsaria.Services;

using Prometheus.Core.Entities;
using Prometheus.Core;

namespace Prometheus.FirstTheme.Product.Core
{
	public partial class DocumentPreviewImage : ContentView
	{
        IFileService _fileService;

        public DocumentPreviewImage(Document document)
		{
			InitializeComponent ();

			var tap = new TapGestureRecognizer();
			tap.Tapped += (object sender, EventArgs args) =>
			{
                // The file service is looked up on the first tap and reused for later taps.
                if (_fileService == null)
                    _fileService = DependencyService.Get<IFileService>();

                _fileService.OpenFile(document.AbsolutePath);
            };

            // Only null and empty titles count as untitled; a title made only of whitespace is
            // shown as it is.
            if (document.Title != null && document.Title != "")
            {
                TitleLabel.Text = " " + document.Title;
            }
            else
            {
                TitleLabel.Text = " " + Strings.Get("Untitled", null);
            }


            GestureRecognizers.Add(tap);

            // Extension checks ignore case, so "Report.PDF" gets the acrobat icon. Any name that
            // matches none of the checks, including one with no extension, falls back to doc.png.
            // Name must not be null.
            if (document.Name.EndsWith(".doc", StringComparison.OrdinalIgnoreCase) || document.Name.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
            {
                ImageView.Source = "word.png";
            }
            else if (document.Name.EndsWith(".xls", StringComparison.OrdinalIgnoreCase) || document.Name.EndsWith(".xlm", StringComparison.OrdinalIgnoreCase) || document.Name.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase) || document.Name.EndsWith(".xlsm", StringComparison.OrdinalIgnoreCase))
            {
                ImageView.Source = "excel.png";
            }
            else if (document.Name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
            {
                ImageView.Source = "acrobat.png";
            }
            else
            {
                ImageView.Source = "doc.png";
            }
        }
	}
}
