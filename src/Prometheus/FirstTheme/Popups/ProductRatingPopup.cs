/*
 * Lets the user rate a booked product with one to three stars and shows that product's date, image
 * and title, plus caller-supplied buttons. The constructor builds the star grid through SetUpGrid,
 * which ends with SetInitialImage. The star click handler then updates the public Rating that
 * callers read along with Comment. Dismissal is left to the caller through OnDismiss and the
 * supplied buttons.
 */
#pragma warning disable CA2252 // This API requires opting into preview features

namespace Prometheus.FirstTheme.Popups;

using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using global::Prometheus.Core.Entities;
using global::Prometheus.Core;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;

public partial class ProductRatingPopup : ContentPage, IPopup {
	public System.EventHandler OnDismiss { get; set; }
	public int Priority { get; set; }
	public int Rating { get; set; }
	public string Titolo { get; set; } = "";
	public string Comment { get => CommentEntry.Text; set => CommentEntry.Text = value; }
	public IList<MyBorderedButton> Buttons { get; set; }
	public ProdottoPrenotazione ReceivedProduct { get; set; }
	public string UUID { get; set; } = "";
	public bool isBlocking { get; set; }
	public bool SkipPopUpShowingRestrictions { get; set; }

	public ProductRatingPopup (int Priority, IList<MyBorderedButton> buttons, ProdottoPrenotazione ReceivedProduct, string Titolo) {
		try {
			InitializeComponent ();
		} catch (System.Exception ex) { }

		Content.BackgroundColor = Color.Transparent;

		// SetUpGrid runs before any property is assigned, so Rating is still 0 and SetInitialImage
		// draws all three stars empty.
		SetUpGrid ();

		this.Priority = Priority;
		Buttons = buttons ?? new List<MyBorderedButton> ();

		this.ReceivedProduct = ReceivedProduct;

		this.Titolo = Titolo;
		string Data = "";
		// The service date is reformatted as "d/M/yyyy H:mm". If it is missing or cannot be
		// parsed, the exception is swallowed and testo keeps its text from the layout.
		try { Data = System.DateTime.Parse (ReceivedProduct.data_servizio).ToString ("d/M/yyyy H:mm"); testo.Text = "Data: " + Data + "\n\nDai un Voto da 1 a 3 stelline al servizio erogato"; }
		catch { }

		try {
			// BigPreview is preferred and Preview is the fallback. With no images, indexing
			// throws, the exception is caught and the image is left unset.
			if (!string.IsNullOrWhiteSpace (this.ReceivedProduct.images [0].BigPreview))
		image.Source = this.ReceivedProduct.images [0].BigPreview;
else
		image.Source = this.ReceivedProduct.images [0].Preview;
} catch (System.Exception ex) { }

		titolo.Text = Titolo;


		// Button colors cycle through the first four main colors: the fifth button (i = 4) gets
		// color 0 again.
		for (int i = 0; i < Buttons.Count; i++) {
			Buttons [i].HeightRequest = 40;
			Buttons [i].MainColor = Configs.MainColors [i % 4];
			buttonView.Children.Add (Buttons [i]);
		}


	}

	public void SetUpGrid () {
		// The stars use the first main color, or a fixed pink when MainColors is null.
		Color starsColor = Configs.MainColors != null ? Configs.MainColors [0] : Color.FromHex ("#F73F6C");
		var columnDef = new ColumnDefinition { Width = GridLength.Auto };
		for (int i = 0; i < 3; i++) {
			starGrid.ColumnDefinitions.Add (columnDef);
		}
		var rowDef = new RowDefinition { Height = GridLength.Auto };
		starGrid.RowDefinitions.Add (rowDef);

		starGrid.ColumnSpacing = 0;

		for (int i = 0; i < 3; i++) {
			StackLayout stack = new StackLayout ();
			stack.Padding = new Thickness (3);
			stack.Spacing = 0;
			stack.Orientation = StackOrientation.Vertical;
			ColoredImageButtonWithIndex Star = new ColoredImageButtonWithIndex (starsColor);
			Star.Index = i;
			Star.HeightRequest = 30;
			Star.WidthRequest = 30;
			Star.Clicked += StarBtn_Clicked;
			stack.Children.Add (Star);
			starGrid.Children.Add (stack, i, 0);
		}

		SetInitialImage ();
	}

	/// <summary>
	/// Clicking the star at index 1 sets Rating to 2, fills stars 0 and 1 and empties star 2.
	/// Raising every star to full opacity marks that a choice has been made.
	/// </summary>
	void StarBtn_Clicked (object sender, System.EventArgs e) {
		int index = ((ColoredImageButtonWithIndex)sender).Index;

		this.Rating = index + 1;

		foreach (StackLayout sl in starGrid.Children) {
			foreach (ColoredImageButtonWithIndex btn1 in sl.Children) {
				btn1.Opacity = 1;

				if (btn1.Index <= index)
					btn1.Image = (FileImageSource)"star.png";
				else
					btn1.Image = (FileImageSource)"starEmpty.png";
			}
		}
	}

	/// <summary>
	/// The 0.6 opacity shows no rating has been picked yet. With Rating 0 the test is Index &lt;=
	/// -1, so every star shows empty.
	/// </summary>
	public void SetInitialImage () {
		foreach (StackLayout sl in starGrid.Children) {
			foreach (ColoredImageButtonWithIndex btn1 in sl.Children) {
				btn1.Opacity = 0.6;
				if (btn1.Index <= (this.Rating - 1))
					btn1.Image = (FileImageSource)"star.png";
				else
					btn1.Image = (FileImageSource)"starEmpty.png";
			}
		}
	}


}
