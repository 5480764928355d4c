/*
 * List cell built from its compiled XAML layout, with the download label's text then set in code.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Prometheus.Documents.Core {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DocumentCell : ViewCell {
		public DocumentCell() {
			InitializeComponent();
			// DownloadLbl exists only after InitializeComponent, so this line must follow it.
			DownloadLbl.Text = "\uF019";
		}
	}
}
