/*
 * Builds a read-only detail view of a PrenotazioneNew in code. It adds Xamarin.Forms labels to
 * FieldStack and OpzioniStack and sets text on the date, coupon and paybond labels, all of which
 * come from the XAML half of this partial class. The constructor stores the object and calls
 * LoadView once, so later changes to the property do not redraw anything. LoadView first adds a
 * consegna block: several caption/value pairs for 1, or a single header for 2. It then appends one
 * entry per item in campi, lists opzioni for "order" entries, and finally fills the date, coupon
 * and paybond labels. Date parse failures are swallowed, leaving the text empty or unchanged.
 */
#define TRACE
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;

using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prometheus.Core.Entities;
using Prometheus.FirstTheme.Product;
using Prometheus.FirstTheme;

namespace Prometheus.FirstTheme.Product.Core
{
	public partial class OrderView : ContentView
	{
		/// <summary>
		/// Only the constructor reads this through LoadView. Assigning it afterwards does not
		/// rebuild the layout unless LoadView runs again.
		/// </summary>
		public PrenotazioneNew CurrentPrenotazione
		{
			get;
			set;
		}
			
		public OrderView (PrenotazioneNew currentPrenotazione)
		{
			// Must run before LoadView, because LoadView uses FieldStack, OpzioniStack and the
			// other named elements that InitializeComponent creates.
			InitializeComponent ();

			CurrentPrenotazione = currentPrenotazione;

			LoadView ();
		}

		private void LoadView()
		{
			// With a null object nothing is built, and every XAML element keeps its markup
			// defaults.
			if (this.CurrentPrenotazione == null)
				return;

			bool canCancel = (this.CurrentPrenotazione.stato == "pending");
			bool canPay = this.CurrentPrenotazione.HasToPay;

			// Hidden and emptied first so a repeated LoadView does not duplicate rows. It becomes
			// visible again only if one of the blocks below adds content. If consegna is neither 1
			// nor 2 and campi is empty, it stays hidden.
			this.FieldStack.IsVisible = false;
			this.FieldStack.Children.Clear ();

			if (this.CurrentPrenotazione.consegna == 1)
			{
				// Allestimento

				StackLayout allestimentoStack = new StackLayout () { Padding = 0 };
				// The 25-unit horizontal padding and 1-unit spacing set the indent used by every
				// row in this view.
				StackLayout Item = new StackLayout () {Padding = new Thickness(25,1), Spacing = 1};

				string dataConsegna = "";

				try
				{
					// DateTime.Parse uses the current culture. On success the value is rewritten
					// as day/month/year with hours and minutes. On any failure, including null,
					// dataConsegna stays empty and the header shows only the resource text.
					dataConsegna = DateTime.Parse(this.CurrentPrenotazione.data_consegna).ToString("dd/MM/yyyy HH:mm");
				}
				catch(Exception) {}

				// FontFamily is picked per platform: iOS takes the font name, Android takes the
				// asset path with a #name suffix, and any other platform gets null, which leaves
				// the default font. Every label below repeats this choice.
				Label headerConsegna = new Label () {TextColor = Color.FromHex("#e3780c"), Text = global::Prometheus.Resources.Strings.Get("DATACONSEGNA", null) + dataConsegna, FontSize = 16, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null))};
				// The separator is a gray StackLayout 0.5 units high, with 25 units of horizontal
				// and 15 of vertical margin. It is added after all the pairs.
				StackLayout sep = new StackLayout () { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness (25,15,25,15) };
				StackLayout Item2 = new StackLayout () {Padding = new Thickness(25,1), Spacing = 1};

				Label headerNomeDestinatario = new Label () {TextColor = Color.FromHex("#e3780c"), Text = global::Prometheus.Resources.Strings.Get("NOMINATIVO", null), FontSize = 12, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null))};
				Label nomeDestinatario = new Label () {TextColor = Color.FromHex("#0f0f0f"), Text = this.CurrentPrenotazione.destinatario_consegna, FontSize = 15, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null))};

				StackLayout Item3 = new StackLayout () {Padding = new Thickness(25,1), Spacing = 1};

				Label headerIndirizzo = new Label () {TextColor = Color.FromHex("#e3780c"), Text = global::Prometheus.Resources.Strings.Get("INDIRIZZO", null), FontSize = 12, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null))};
				Label indirizzo = new Label () {TextColor = Color.FromHex("#0f0f0f"), Text = this.CurrentPrenotazione.indirizzo_consegna, FontSize = 15, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null))};

				StackLayout Item4 = new StackLayout () {Padding = new Thickness(25,1), Spacing = 1};

				Label headerCap = new Label () {TextColor = Color.FromHex("#e3780c"), Text = global::Prometheus.Resources.Strings.Get("CAP", null), FontSize = 12, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null))};
				Label cap = new Label () {TextColor = Color.FromHex("#0f0f0f"), Text = this.CurrentPrenotazione.cap_consegna, FontSize = 15, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null))};

				StackLayout Item5 = new StackLayout () {Padding = new Thickness(25,1), Spacing = 1};

				Label headerComune = new Label () {TextColor = Color.FromHex("#e3780c"), Text = global::Prometheus.Resources.Strings.Get("COMUNE", null), FontSize = 12, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null))};
				Label comune = new Label () {TextColor = Color.FromHex("#0f0f0f"), Text = this.CurrentPrenotazione.comune_consegna, FontSize = 15, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null))};

				StackLayout Item6 = new StackLayout () {Padding = new Thickness(25,1), Spacing = 1};

				Label headerProvincia = new Label () {TextColor = Color.FromHex("#e3780c"), Text = global::Prometheus.Resources.Strings.Get("PROVINCIA", null), FontSize = 12, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null))};
				Label provincia = new Label () {TextColor = Color.FromHex("#0f0f0f"), Text = this.CurrentPrenotazione.provincia_consegna, FontSize = 15, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null))};

				StackLayout Item7 = new StackLayout () {Padding = new Thickness(25,1), Spacing = 1};

				Label headerNazione = new Label () {TextColor = Color.FromHex("#e3780c"), Text = global::Prometheus.Resources.Strings.Get("NAZIONE", null), FontSize = 12, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null))};
				Label nazione = new Label () {TextColor = Color.FromHex("#0f0f0f"), Text = this.CurrentPrenotazione.nazione_consegna, FontSize = 15, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null))};

				StackLayout Item8 = new StackLayout () {Padding = new Thickness(25,1), Spacing = 1};

				Label headerNote = new Label () { TextColor = Color.FromHex("#e3780c"), Text = global::Prometheus.Resources.Strings.Get("NOTE", null), FontSize = 12, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null)) };
				Label note = new Label () {TextColor = Color.FromHex("#0f0f0f"), Text = this.CurrentPrenotazione.note_consegna, FontSize = 15, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null))};

				// Only this exact string skips the date row. Any other value still adds the
				// header, even when parsing failed and nothing follows the resource text.
				if (this.CurrentPrenotazione.data_consegna != "0000-00-00 00:00:00")
				{
					Item.Children.Add (headerConsegna);

					allestimentoStack.Children.Add(Item);
				}

				// Each pair is added whether or not its value is set. A null or empty field gives
				// an empty value label under its caption.
				Item2.Children.Add (headerNomeDestinatario);
				Item2.Children.Add (nomeDestinatario);

				allestimentoStack.Children.Add (Item2);

				Item3.Children.Add (headerIndirizzo);
				Item3.Children.Add (indirizzo);

				allestimentoStack.Children.Add (Item3);

				Item4.Children.Add (headerCap);
				Item4.Children.Add (cap);

				allestimentoStack.Children.Add (Item4);

				Item5.Children.Add (headerComune);
				Item5.Children.Add (comune);

				allestimentoStack.Children.Add (Item5);

				Item6.Children.Add (headerProvincia);
				Item6.Children.Add (provincia);

				allestimentoStack.Children.Add (Item6);

				Item7.Children.Add (headerNazione);
				Item7.Children.Add (nazione);

				allestimentoStack.Children.Add (Item7);

				Item8.Children.Add (headerNote);
				Item8.Children.Add (note);

				allestimentoStack.Children.Add (Item8);

				allestimentoStack.Children.Add (sep);

				// The whole block becomes one child of FieldStack, so it always comes before the
				// campi entries added below.
				this.FieldStack.Children.Add(allestimentoStack);
				this.FieldStack.IsVisible = true;
			}
			else if (this.CurrentPrenotazione.consegna == 2)
			{
				// For consegna 2 only a fixed header is shown, with no date appended. Its
				// separator has no horizontal margin, unlike the one in the first block.
				StackLayout ritiroStack = new StackLayout () { Padding = 0 };
				StackLayout Item = new StackLayout () {Padding = new Thickness(25,1), Spacing = 1};

				Label headerRitiro = new Label() { TextColor = Color.FromHex("#e3780c"), Text = global::Prometheus.Resources.Strings.Get("DATACONSEGNARITIRO", null), FontSize = 16, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null)) };
				StackLayout sep = new StackLayout () { HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.Gray, HeightRequest = 0.5, Margin = new Thickness (0, 15,0,15) };

				Item.Children.Add(headerRitiro);

				ritiroStack.Children.Add(Item);
				ritiroStack.Children.Add (sep);

				this.FieldStack.Children.Add(ritiroStack);
				this.FieldStack.IsVisible = true;
			}

			// A null or empty campi list adds nothing and leaves FieldStack visibility as the
			// consegna block set it.
			if ((this.CurrentPrenotazione.campi != null) && (this.CurrentPrenotazione.campi.Count > 0))
			{
				foreach (MissingField f in this.CurrentPrenotazione.campi)
				{
					StackLayout stackContainer = new StackLayout () { Padding = 0 };

					StackLayout Item = new StackLayout () {Padding = new Thickness(25,1), Spacing = 1};
					StackLayout filesStack = new StackLayout () {Padding = new Thickness(25,1), Spacing = 1};
					// The field name is upper-cased and used as the caption.
					Label labelInputText = new Label () {TextColor = Color.FromHex("#0f0f0f"), Text = f.Name.ToUpper(), FontSize = 12, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null))};

					// When true, the row shows the text answer. It is set to false only for file
					// or multifile fields that have at least one file, and those rows show the
					// file list instead.
					bool add = true;

					if ((f.Type == "file") || (f.Type == "multifile"))
					{
						// A file-type field with a null or empty Files list falls through to the
						// text answer, which is usually " - ".
						if ((f.Files != null) && (f.Files.Count > 0))
						{
							add = false;

							foreach (ElencoFiles file in f.Files)
							{
								Label fileLabel = new Label () {TextColor = Color.FromHex("#303030"), Text = file.valore, FontSize = 15, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null))};

								TapGestureRecognizer fileTap = new TapGestureRecognizer();
								// Since C# 5, each foreach iteration has its own copy of file, so
								// every label's handler opens its own path.
								fileTap.Tapped += (sender, args) => 
									{
										try
										{
											// The Uri constructor throws on a null or malformed
											// path. That exception, and any thrown by OpenUri,
											// goes to DisplayUnknownError instead of escaping the
											// tap handler.
											Device.OpenUri (new Uri(file.path));
										}
										catch (Exception ex)
										{
											Prometheus.DisplayUnknownError(ex);
										}
									};

								fileLabel.GestureRecognizers.Add(fileTap);

								filesStack.Children.Add(fileLabel);
							}
						}
					}

					if ((f.Type == "data") || (f.Type == "native-data"))
					{
						try
						{
							// The reformatted date is written back into f.Answer, changing the
							// model object itself. If parsing fails, Answer keeps its original
							// text.
							DateTime date = DateTime.Parse(f.Answer);

							f.Answer = date.ToString("dd/MM/yyyy");
						}
						catch (Exception) {}
					}

					string answer = f.Answer;

					// Null, empty or whitespace-only answers are shown as " - " so the row never
					// looks blank.
					if (string.IsNullOrWhiteSpace(f.Answer))
						answer = " - ";
					
					// This label is built even for file rows, but only one of it and filesStack is
					// added below.
					Label labelAnswer = new Label () {TextColor = Color.FromHex("#303030"), Text = answer, FontSize = 15, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null))};

					Item.Children.Add (labelInputText);

					if (add)
					{
						Item.Children.Add (labelAnswer);
					}
					else
					{
						Item.Children.Add (filesStack);
					}

					stackContainer.Children.Add(Item);

					// Each field gets its own container, appended in campi order after any
					// consegna block.
					this.FieldStack.Children.Add(stackContainer);
				}

				this.FieldStack.IsVisible = true;
			}

			// Options are listed only when tipo is exactly "order" and opzioni has items.
			// Otherwise the else branch hides OpzioniStack without clearing it.
			if (this.CurrentPrenotazione.tipo == "order" && (this.CurrentPrenotazione.opzioni != null) && this.CurrentPrenotazione.opzioni.Count > 0)
			{
				// Cleared only on this path, so a repeated LoadView replaces the earlier option
				// rows instead of adding to them.
				this.OpzioniStack.Children.Clear();

				foreach (Opzioni option in this.CurrentPrenotazione.opzioni)
				{
					StackLayout stackContainer = new StackLayout () { Padding = 0 };
					StackLayout Item = new StackLayout () {Padding = new Thickness(25,1), Spacing = 1};

					Label labelInputText = new Label () {TextColor = Color.FromHex("#0f0f0f"), Text = option.opzione.ToUpper(), FontSize = 12, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Bold" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Bold.ttf#Poppins-Bold" : null))};

					string labelAnswerStr = option.valore;

					if (string.IsNullOrWhiteSpace(option.valore))
						labelAnswerStr = " - ";

					// A price is appended only when it is positive. For example, valore "Large"
					// with prezzo 2 shows "Large - " followed by NumberFormat(2, true). An empty
					// valore with a price gives " -  - " followed by the formatted price.
					if (option.prezzo > 0)
					{
						labelAnswerStr += " - " + Prometheus.NumberFormat(option.prezzo, true);
					}

					Label labelAnswer = new Label () {TextColor = Color.FromHex("#303030"), Text = labelAnswerStr, FontSize = 15, FontFamily = (Device.RuntimePlatform == "iOS" ? "Poppins-Regular" : (Device.RuntimePlatform == "Android" ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null))};

					Item.Children.Add (labelInputText);
					Item.Children.Add (labelAnswer);

					stackContainer.Children.Add(Item);

					this.OpzioniStack.Children.Add(stackContainer);

					// Setting this inside the loop gives the same result as setting it once after,
					// because the loop body runs at least once here.
					this.OpzioniStack.IsVisible = true;
				}
			}
			else
			{
				this.OpzioniStack.IsVisible = false;
			}

			// Coupon and paybond are handled only for "order". When their values are blank, their
			// visibility and text stay as the XAML defines them.
			if (this.CurrentPrenotazione.tipo == "order")
			{
				this.DateLbl.Text = "DATA RICHIESTA ";
				this.DateLabel.Text = this.CurrentPrenotazione.ParsedDataRichiesta;

				if (!string.IsNullOrWhiteSpace(this.CurrentPrenotazione.coupon))
				{
					this.CouponLbl.IsVisible = true;
					this.CouponLabel.IsVisible = true;

					this.CouponLbl.Text = "COUPON ";
					this.CouponLabel.Text = this.CurrentPrenotazione.coupon;
				}

				if (!string.IsNullOrWhiteSpace(this.CurrentPrenotazione.paybond))
				{
					this.PaybondLbl.IsVisible = true;
					this.PaybondLabel.IsVisible = true;

					this.PaybondLbl.Text = "PAYBOND ";
					this.PaybondLabel.Text = this.CurrentPrenotazione.paybond;
				}
			}
			else
			{
				// For any other tipo only the date labels are hidden. The coupon and paybond
				// labels are left untouched.
				this.DateLbl.IsVisible = false;
				this.DateLabel.IsVisible = false;
			}
		}
		}
}
