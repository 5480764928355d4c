/*
 * Shows one course enrolment for the logged-in user and lets them upload a certificate file. The
 * constructor builds the header, one CorsoView per course, the enrolment and certificate dates,
 * and a tappable certificate link when one exists. A TaggedFilePicker drives the submit button:
 * any change re-checks the picked value and shows or enables the button to match. SendFile posts
 * the file with the enrolment id as a multipart request. On success it asks the enclosing
 * NewAccountDetailPage to reload enrolments; on server or connection error it shows an alert and
 * gives the picker a new file box.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Valsaria.Utils;
using Valsaria.UI.Widgets;
using Prometheus.Core.Entities;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Forms;
using Valsaria.Resources;
using Prometheus.Core;
using Prometheus.Navigation;
using Rg.Plugins.Popup.Services;
using Prometheus.Core.Utils.UI;
using Rg.Plugins.Popup.Pages;
using System.Net.Http;

using Prometheus.Core.Utils;

namespace Prometheus.FirstTheme.User.Core
{
	public partial class IscrittoCorsoView : ContentView
	{
		/// <summary>
		/// Kept as a field because both the submit handler and SendFile read the chosen file from
		/// it.
		/// </summary>
		TaggedFilePicker picker { get; set; }
		/// <summary>
		/// The enclosing page is used for the loading indicator, alerts and reloading after a
		/// successful upload.
		/// </summary>
		NewAccountDetailPage SuperPage { get; set; }

		IscrittoCorso Iscritto { get; set; }

		Xamarin.Forms.Button SubmitButton { get; set; }

		public IscrittoCorsoView(IscrittoCorso iscritto)
		{
			InitializeComponent ();

			Iscritto = iscritto;

			nomeUtenteLabelTitle.Text = Strings.Get("CourseEnrolmentFor", null) + ": " + Configs.Utente.Nome + " " + Configs.Utente.Cognome;
			nomeUtenteLabelTitle.TextColor = Configs.MainColors [0];

			// Cleared first so the course list holds only this enrolment's courses.
			corsiView.Children.Clear();

			if (iscritto.corsi != null)
			{
				foreach (var item in iscritto.corsi)
				{
					CorsoView cor = new CorsoView(item);

					corsiView.Children.Add(cor);
				}
			}

			iscrizioneDateTitle.Text = Strings.Get("EnrolmentDate", null) + ": ";
			iscrizioneDateTitle.TextColor = Configs.MainColors [0];
			try
			{
				iscrizioneDateValue.Text = DateTime.Parse(iscritto.data_iscrizione).ToString("dd/MM/yyyy");
			}
			catch 
			{
				
			}

			certificatoDateTitle.Text = Strings.Get("ApptExpiryDate", null) + ": ";
			certificatoDateTitle.TextColor = Configs.MainColors [0];
			try
			{
				// Dates are shown as dd/MM/yyyy; a parse failure is ignored and leaves the label
				// as it was.
				certificatoDateValue.Text = DateTime.Parse(iscritto.data_consegna_certificato).ToString("dd/MM/yyyy");
			}
			catch 
			{
				
			}

			if (iscritto.certificato != null)
			{
				certView.IsVisible = true;

				certificatoTitle.Text = Strings.Get("Cert", null) + ": ";
				certificatoTitle.TextColor = Configs.MainColors [0];
				certificatoValue.Text = iscritto.certificato.filename;
				// Tapping the file name opens the certificate's real_path; an invalid URI is
				// swallowed, so the tap does nothing.
				var certificatoTap = new TapGestureRecognizer () { NumberOfTapsRequired = 1 };
				certificatoTap.Tapped += (sender, e) => {
					try
					{
						Device.OpenUri(new Uri(iscritto.certificato.real_path));
					}
					catch
					{

					}
				};
				certificatoValue.GestureRecognizers.Add(certificatoTap);
			}
			else
			{
				certView.IsVisible = false;
			}

			allegatoUploadView.IsVisible = false;

			picker = new TaggedFilePicker() { BorderColor = Configs.MainColors [0], TextColor = Configs.MainColors [0], BackColor = Configs.MainColors [0] };
			// The handler reads SubmitButton when it fires, so it depends on the button being
			// assigned further down before any change event.
			picker.OnChange += (sender, e) =>
			{
				SubmitButton.IsVisible = picker.IsValueValid ();
				SubmitButton.IsEnabled = picker.IsValueValid ();
			};

			// The cast yields null if the current page is not a NewAccountDetailPage, and SendFile
			// then has no page to work with.
			SuperPage = ControllerPage.GetCurrentPage() as NewAccountDetailPage;

			SubmitButton = new ActionButton(Strings.Get("Send", null), null) { BackgroundColor = Configs.MainColors[0], TextColor = Configs.TertiaryColor, CornerRadius = 7, WidthRequest = 100 };
			SubmitButton.HorizontalOptions = LayoutOptions.Center;
			SubmitButton.IsVisible = true;
			// Starts disabled and stays that way until the picker reports a valid value.
			SubmitButton.IsEnabled = false;
			SubmitButton.Clicked += (sender, e) =>
			{
				// Checked again on click, so a stale enabled state cannot send an invalid
				// selection.
				if (picker.IsValueValid())
				  {
					  SendFile();
				  }
			};
		}

		public void SendFile()
		{
			Dictionary<string, string> values = new Dictionary<string, string>();

			// The enrolment id is the only form field sent alongside the file.
			values["id_iscritto"] = Iscritto.id_iscritto;

			var fileData = picker.getFirstFile();

			// With no file data the request is skipped and the picker simply gets a new file box.
			if (fileData.Value != null)
			{
				SuperPage.IsLoading = true;
				HttpHelper helper = new HttpHelper();
				helper.MultipartPost<Valsaria.Utils.HttpResponse>("api_user_upload_certificate.php", values, fileData);

				helper.OnResult += (sender, e) => {
					HttpHelperEventArgs<Valsaria.Utils.HttpResponse> x = e as HttpHelperEventArgs<Valsaria.Utils.HttpResponse>;

					var response = x.response;

					SuperPage.IsLoading = false;

					// Only a Success value of exactly 1 counts as success; anything else shows the
					// server's Error text.
					if(response.Success == 1)
					{
						allegatoUploadView.IsVisible = false;

						SuperPage.LoadIscrittiCorsi();
					}
					else
					{
						SuperPage.DisplayAlert(Strings.Get("Error", null), response.Error, Strings.Get("Close", null));

						picker.AddNewFileBoxView();
					}
				};

				// Network failures clear the loading state, show a generic connection error, and
				// reset the picker like a server error does.
				helper.OnError += (sender, e) => {
					SuperPage.IsLoading = false;
					SuperPage.DisplayAlert(Strings.Get("Error", null), Strings.Get("ConnectionError", null), Strings.Get("Close", null));
					picker.AddNewFileBoxView();
				};
			}
			else
			{
				SuperPage.IsLoading = false;

				picker.AddNewFileBoxView();
			}
		}
	}
}
