/*
 * Handles entry points for invitations, referral and agent codes, coupons, admin chat links, table
 * QR check-in and shortcut pages in the application class. The network methods share one pattern:
 * set AppIsLoading, post to an endpoint through a new HttpHelper, then clear AppIsLoading in both
 * the OnResult and OnError handlers before showing an alert or pushing a page. The share methods
 * build a message body and a link from Configs and pass them to ShareService. The Open* methods
 * return a Task<bool> from a TaskCompletionSource, which becomes true 500 ms after a page is
 * pushed, or false at once when the required state is missing. Coupons take two steps,
 * HandleCouponSelected then ActivateCoupon, and HandleOpenUrlAdmin awaits OpenAdminPanel before it
 * opens a chat.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prometheus.Admin;
using Prometheus.Admin.Chat;
using Prometheus.Admin.Chat.BraviroChatWD;
using Prometheus.Admin.Tables;
using Prometheus.Community;
using Prometheus.Core;
using Prometheus.Core.HttpResponses;
using Prometheus.FirstTheme.Product;
using Prometheus.Helpers;
using Prometheus.Navigation;
using Prometheus.Popups;
using Prometheus.Product;
using Prometheus.Services;
using Prometheus.UI.InstantWin;
using Prometheus.User;
using Xamarin.Essentials;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;
using ZXing;
using FirstThemeRegistrationPage = Prometheus.FirstTheme.User.RegistrationPage;
using NavigationPage = Valsaria.UI.Pages.NavigationPage;
using RegistrationPage = Prometheus.User.RegistrationPage;
using Strings = Prometheus.Resources.Strings;
using TabSelected = Prometheus.FirstTheme.User.TabSelected;

namespace Prometheus;

public partial class Prometheus : Application, ILogoutManager, IPopupHelper, WebExceptionHelper, IRefreshMenu, IRefreshContentManager, ILoadingPage, IDebugger
{
	public static async void HadleCodiceAmico(string code, string param = null)
	{
		// The code is stored upper-cased, so "ab12" is kept as "AB12". The optional param is
		// stored as given and may be null.
		Configs.FromCodiceAmico = code.ToUpper();
		Configs.ParamCodiceAmico = param;
		Page pageOnScreen = GetPageOnScreen();
		// When the themed registration page is already showing, only Configs is updated and no
		// alert or navigation follows.
		if (!(pageOnScreen is FirstThemeRegistrationPage))
		{
			await DisplayAlert("Codice Amico", "Sei stato invitato ad utilizzare questa app da un utente con:\n\ncodice amico: " + Configs.FromCodiceAmico, "Ok", AlertKind.Undefined);
			await ControllerPage.PushNewPage(new RegistrationPage().GetThemedPage());
		}
	}

	public static async void HadleCodiceAgente(string code, bool is_agente = false)
	{
		// FromCodiceAgente is always set, and FromInviteAgente only when is_agente is true. Both
		// hold the upper-cased code.
		Configs.FromCodiceAgente = code.ToUpper();
		if (is_agente)
		{
			Configs.FromInviteAgente = code.ToUpper();
		}
		await DisplayAlert("Codice Agente", "Sei stato invitato ad utilizzare questa app da un utente con:\n\ncodice agente: " + Configs.FromCodiceAgente, "Ok", AlertKind.Undefined);
		// The callback runs through CheckLogin, after the invitation alert has been dismissed.
		GenericHelpers.CheckLogin(async delegate
		{
			// Both sides are trimmed and lower-cased before comparing, so a stored " ab1 " matches
			// the code "AB1". Agent management must be on and the user must have a non-blank
			// from_codice_agente.
			if (Configs.GestioneAgenti && Configs.GetCurrentUser() != null && !string.IsNullOrWhiteSpace(Configs.GetCurrentUser().from_codice_agente) && Configs.GetCurrentUser().from_codice_agente.Trim().ToLower() == code.Trim().ToLower())
			{
				await DisplayAlert("Complimenti", "La tua registrazione è stata associata all'agente con:\n\ncodice agente: " + Configs.FromCodiceAgente, "OK", "", AlertKind.Success);
			}
		});
	}

	/// <summary>
	/// Builds a vCard from the current user, who must not be null, and opens the system share sheet
	/// with it. Empty or null name, email and avatar fields become empty strings, while the phone
	/// number is passed as stored.
	/// </summary>
	public static void ShareVCard(string param = null)
	{
		string first_name = "";
		if (!string.IsNullOrEmpty(Configs.GetCurrentUser().nome_utente))
		{
			first_name = Configs.GetCurrentUser().nome_utente;
		}
		string last_name = "";
		if (!string.IsNullOrEmpty(Configs.GetCurrentUser().cognome_utente))
		{
			last_name = Configs.GetCurrentUser().cognome_utente;
		}
		string name = "";
		if (!string.IsNullOrEmpty(Configs.GetCurrentUser().NomeCompleto))
		{
			name = Configs.GetCurrentUser().NomeCompleto;
		}
		string mail = "";
		if (!string.IsNullOrEmpty(Configs.GetCurrentUser().email))
		{
			mail = Configs.GetCurrentUser().email;
		}
		string image = "";
		if (!string.IsNullOrEmpty(Configs.GetCurrentUser().avatar))
		{
			image = Configs.GetCurrentUser().avatar;
		}
		// Title and FormattedName both carry the full name. The single work address has an empty
		// description.
		VcfContact contact = new VcfContact
		{
			FirstName = first_name,
			LastName = last_name,
			FormattedName = name,
			Email = mail,
			Organization = Configs.CurrentActivity.ActivityData.nome_societa,
			Photo = image,
			Title = name,
			Phones = new List<VcfPhone>
			{
				new VcfPhone
				{
					Number = Configs.GetCurrentUser().cellulare,
					Type = "WORK"
				}
			},
			Addresses = new List<VcfAddress>
			{
				new VcfAddress
				{
					Description = "",
					Type = "work"
				}
			}
		};
		// VcfFileHelper.CreateFile supplies the file path, which Xamarin.Essentials Share sends to
		// the platform share sheet.
		Share.RequestAsync(new ShareFileRequest
		{
			Title = name,
			File = new ShareFile(VcfFileHelper.CreateFile(contact))
		});
	}

	public static void InvitaAmico(string param = null)
	{
		string activityNameSent = Configs.CurrentActivityName;
		string body = Configs.InviteFriendText;
		// A blank configured text falls back to the localized "CheckoutApp" string followed by the
		// quoted activity name on a new line.
		if (string.IsNullOrWhiteSpace(body))
		{
			body = Strings.Get("CheckoutApp") + "\n\"" + activityNameSent + "\"";
		}
		string link;
		// A demo retailer shares the project-code link built on OriginalBaseUrl. Every other case
		// uses BaseUrl plus "/app/".
		if (Configs.IsRetailer && Configs.IsDemo)
		{
			link = Configs.OriginalBaseUrl + "/project_code/" + Configs.CurrentActivity.DemoCode;
		}
		else
		{
			link = Configs.BaseUrl + "/app/";
			// With codice_amico "AB12" and param "p" the link ends in "/app/AB12/p". Without a
			// referral code, param is ignored and the link ends in "/app/".
			if (Configs.GetCurrentUser() != null && !string.IsNullOrWhiteSpace(Configs.GetCurrentUser().codice_amico))
			{
				link += Configs.GetCurrentUser().codice_amico;
				if (!string.IsNullOrEmpty(param))
				{
					link = link + "/" + param;
				}
			}
		}
		ShareService.ShareText(activityNameSent, body, link);
	}

	/// <summary>
	/// A non-empty url_definito replaces both the link and the body with fixed text. Otherwise the
	/// link is built as in InvitaAmico, but from the agent code, and this path needs a current
	/// user.
	/// </summary>
	public static void InvitaCliente(string url_definito = null)
	{
		string activityNameSent = Configs.CurrentActivityName;
		string body = Configs.InviteClienteText;
		if (string.IsNullOrWhiteSpace(body))
		{
			body = Strings.Get("CheckoutApp") + "\n\"" + activityNameSent + "\"";
		}
		string link;
		if (string.IsNullOrEmpty(url_definito))
		{
			if (Configs.IsRetailer && Configs.IsDemo)
			{
				link = Configs.OriginalBaseUrl + "/project_code/" + Configs.CurrentActivity.DemoCode;
			}
			else
			{
				link = Configs.BaseUrl + "/app/";
				if (!string.IsNullOrWhiteSpace(Configs.GetCurrentUser().codice_agente))
				{
					// The prefix is joined without a separator, so agent code "AG1" gives a link
					// ending in "/app/codeagenteAG1".
					link = link + "codeagente" + Configs.GetCurrentUser().codice_agente;
				}
			}
		}
		else
		{
			link = url_definito;
			body = "Ciao, iscriviti su SpediVeloce!\r\nUtilizza il codice sconto e prova l' innovativo servizio che ti consente di effettuare piccole e medie spedizioni in qualsiasi momento! Metti l'annuncio, decidi il prezzo della consegna e aspetta il corriere\u00A0per\u00A0il\u00A0ritiro.";
		}
		ShareService.ShareText(activityNameSent, body, link);
	}

	/// <summary>
	/// Mirrors InvitaCliente without the override: the agent code follows the "inviteagente"
	/// prefix, so "AG1" gives "/app/inviteagenteAG1". This needs a current user unless the app is a
	/// demo retailer.
	/// </summary>
	public static void InvitaAgente()
	{
		string activityNameSent = Configs.CurrentActivityName;
		string body = Configs.InviteAgenteText;
		if (string.IsNullOrWhiteSpace(body))
		{
			body = Strings.Get("CheckoutApp") + "\n\"" + activityNameSent + "\"";
		}
		string link;
		if (Configs.IsRetailer && Configs.IsDemo)
		{
			link = Configs.OriginalBaseUrl + "/project_code/" + Configs.CurrentActivity.DemoCode;
		}
		else
		{
			link = Configs.BaseUrl + "/app/";
			if (!string.IsNullOrWhiteSpace(Configs.GetCurrentUser().codice_agente))
			{
				link = link + "inviteagente" + Configs.GetCurrentUser().codice_agente;
			}
		}
		ShareService.ShareText(activityNameSent, body, link);
	}

	public static void HandleInviteSelected(string code)
	{
		// A blank code returns before any request is made or the loading state changes.
		if (string.IsNullOrWhiteSpace(code))
		{
			return;
		}
		AppIsLoading = true;
		HttpHelper helper = new HttpHelper();
		helper.Post<InviteUserHttpResponse>("api_user_invite_event.php", new Dictionary<string, string>
		{
			{
				"action",
				"verify_code"
			}
		}, new Dictionary<string, string>
		{
			{
				"code",
				code
			}
		});
		// The lambda captures code, so CorrectInvite receives it together with the sender and the
		// response arguments.
		helper.OnResult += (object sender, EventArgs args) => CorrectInvite(code, sender, args);
		helper.OnError += delegate(object sender, Exception e)
		{
			AppIsLoading = false;
			DisplayUnknownError(e);
		};
	}

	/// <summary>
	/// Activates an event invitation by sending the code with active=1 to the same endpoint as
	/// HandleInviteSelected.
	/// </summary>
	public static void Invite(string code)
	{
		if (string.IsNullOrWhiteSpace(code))
		{
			return;
		}
		AppIsLoading = true;
		HttpHelper helper = new HttpHelper();
		helper.Post<InviteUserHttpResponse>("api_user_invite_event.php", new Dictionary<string, string>
		{
			{
				"action",
				"activate_link"
			}
		}, new Dictionary<string, string>
		{
			{
				"code",
				code
			},
			{
				"active",
				"1"
			}
		});
		helper.OnResult += async delegate(object _, EventArgs e)
		{
			AppIsLoading = false;
			// The cast relies on HttpHelper raising OnResult with the typed args that match the
			// Post<InviteUserHttpResponse> call.
			HttpHelperEventArgs<InviteUserHttpResponse> args = (HttpHelperEventArgs<InviteUserHttpResponse>)e;
			InviteUserHttpResponse response = args.response;
			// Only Success == 1 counts as success. Any other value shows the server's Error text.
			if (response.Success == 1)
			{
				// The detail page for the returned id_prenotazione opens only when the alert
				// reports confirmation.
				if (await DisplayAlert("Grazie", "Sei stato aggiunto alla lista dei partecipanti", "Chiudi", string.Empty, AlertKind.Success))
				{
					await ControllerPage.PushNewPage(new Product.InvitoDetailPage(null, response.id_prenotazione, false).GetThemedPage());
				}
			}
			else
			{
				await DisplayError(response.Error);
			}
		};
		helper.OnError += delegate(object sender, Exception e)
		{
			AppIsLoading = false;
			DisplayUnknownError(e);
		};
	}

	/// <summary>
	/// The first of two coupon steps: it verifies the link and shows the transfer details, and only
	/// confirmation leads to ActivateCoupon with the same code.
	/// </summary>
	public static void HandleCouponSelected(string code)
	{
		if (string.IsNullOrWhiteSpace(code))
		{
			return;
		}
		AppIsLoading = true;
		HttpHelper helper = new HttpHelper();
		helper.Post<VerifyLinkHttpResponse>("api_user_credit_transfer.php", new Dictionary<string, string>
		{
			{
				"action",
				"verify_link"
			}
		}, new Dictionary<string, string>
		{
			{
				"code",
				code
			}
		});
		helper.OnResult += async delegate(object _, EventArgs e)
		{
			AppIsLoading = false;
			HttpHelperEventArgs<VerifyLinkHttpResponse> args = (HttpHelperEventArgs<VerifyLinkHttpResponse>)e;
			VerifyLinkHttpResponse response = args.response;
			if (response.Success == 1)
			{
				// A success response without movimento still ends in a generic error, because the
				// details needed for the dialog are missing.
				if (response.movimento != null)
				{
					// The message joins the sender name, a localized phrase, the amount from
					// VariazioneVal and the note. The confirm button credits the coupon and the
					// cancel button does nothing further.
					bool confirmed = await DisplayAlert(Strings.Get("coupon_regalo"), response.movimento.name_modified + " " + Strings.Get("coupon_regalo_1") + " \n\n" + response.movimento.VariazioneVal + "\n\n" + response.movimento.note, Strings.Get("accredita_coupon"), Strings.Get("annulla"), AlertKind.Success);
					if (confirmed)
					{
						ActivateCoupon(code);
					}
				}
				else
				{
					DisplayUnknownError();
				}
			}
			else
			{
				await DisplayError(response.Error);
			}
		};
		helper.OnError += delegate(object sender, Exception e)
		{
			AppIsLoading = false;
			DisplayUnknownError(e);
		};
	}

	/// <summary>
	/// The second coupon step calls activate_link on the same credit-transfer endpoint. On success
	/// the user can jump to the profile tab of the account page.
	/// </summary>
	public static void ActivateCoupon(string code)
	{
		if (string.IsNullOrWhiteSpace(code))
		{
			return;
		}
		AppIsLoading = true;
		HttpHelper helper = new HttpHelper();
		helper.Post<VerifyLinkHttpResponse>("api_user_credit_transfer.php", new Dictionary<string, string>
		{
			{
				"action",
				"activate_link"
			}
		}, new Dictionary<string, string>
		{
			{
				"code",
				code
			}
		});
		helper.OnResult += async delegate(object _, EventArgs e)
		{
			AppIsLoading = false;
			HttpHelperEventArgs<VerifyLinkHttpResponse> args = (HttpHelperEventArgs<VerifyLinkHttpResponse>)e;
			VerifyLinkHttpResponse response = args.response;
			if (response.Success == 1)
			{
				if (await DisplayAlert(Strings.Get("copupon_accreditato"), Strings.Get("buono_updated"), Strings.Get("vai_profilo"), Strings.Get("close"), AlertKind.Success))
				{
					await ControllerPage.PushNewPage(new AccountDetailPage(false, TabSelected.ProfileDetail).GetThemedPage());
				}
			}
			else
			{
				await DisplayError(response.Error);
			}
		};
		helper.OnError += delegate(object sender, Exception e)
		{
			AppIsLoading = false;
			DisplayUnknownError(e);
		};
	}

	/// <summary>
	/// Works only in retailer apps. An admin opens the chat link, a logged-in non-admin gets a
	/// refusal, and a guest is sent to login, after which this method runs again with the same
	/// arguments.
	/// </summary>
	public async void HandleOpenUrlAdmin(string Url, bool hideCarousel = false, bool overrideRootPage = false)
	{
		if (Configs.IsRetailer)
		{
			if (Configs.IsAdmin)
			{
				Page PageOnScreen = GetPageOnScreen();
				// The URL is lower-cased and split on "/chat/". For ".../chat/12/345", UrlParts[1]
				// is "12/345", which splits into "12" and "345". At least two segments are needed
				// to continue.
				string[] UrlParts = Url.ToLower().Split(new string[1] { "/chat/" }, StringSplitOptions.None);
				if (UrlParts.Length > 1)
				{
					string[] subUrlComponents = UrlParts[1].Split(new string[1] { "/" }, StringSplitOptions.None);
					if (subUrlComponents.Length > 1)
					{
						// The admin panel opens first. If OpenAdminPanel reports false, no chat is
						// opened.
						if (!(await OpenAdminPanel()))
						{
							return;
						}
						string id_attivita = subUrlComponents[0].Replace("/", "");
						string text = subUrlComponents[1].Replace("/", "");
						// A numeric second segment becomes id_iscritto. Any other value becomes
						// the session id, and id_iscritto stays "0". So "345" gives id 345, while
						// "abc" gives id "0" with session "abc", lower-cased because of the
						// earlier ToLower.
						bool idParts = int.TryParse(text, out var parsedId);
						string id_iscritto = "0";
						string sessione_iscritto = "";
						if (idParts)
						{
							id_iscritto = text;
						}
						else
						{
							sessione_iscritto = text;
						}
						// PageOnScreen was read before OpenAdminPanel ran. A matching chat page
						// for the same activity and subscriber only reloads its messages when both
						// sessions are blank, the sessions are equal, or a numeric id was given.
						if (PageOnScreen != null && PageOnScreen is IChatPage && (((IChatPage)PageOnScreen).IdIscritto == id_iscritto && ((IChatPage)PageOnScreen).IdAttivita == id_attivita) && ((string.IsNullOrWhiteSpace(((IChatPage)PageOnScreen).SessioneIscritto) && string.IsNullOrWhiteSpace(sessione_iscritto)) || ((IChatPage)PageOnScreen).SessioneIscritto == sessione_iscritto || id_iscritto != "0"))
						{
							((IChatPage)PageOnScreen).LoadMessages();
							return;
						}
						List<Utente> lt_utenti = new List<Utente>();
						// Otherwise a new chat page is pushed with an empty user list and an empty
						// second argument.
						Page p = new BraviroChatPageWD(id_attivita, "", id_iscritto, sessione_iscritto, lt_utenti);
						ControllerPage.PushNewPage(p);
					}
				}
			}
			else if (Configs.IsUserLogged)
			{
				DisplayAlert("Attenzione", "Non ti è consentito eseguire questa operazione con il login effettuato... Loggati come amministratore e riprova. ", "Chiudi", AlertKind.Generic);
			}
			else
			{
				GenericHelpers.CheckLogin(delegate
				{
					HandleOpenUrlAdmin(Url, hideCarousel, overrideRootPage);
				});
			}
		}
		else
		{
			DisplayAlert("Attenzione", "Non ti è consentito eseguire questa operazione in quet'app...", "Chiudi", AlertKind.Generic);
		}
	}

	/// <summary>
	/// Replaces the root with the user's instant-win page, which needs a non-null instant_win. A
	/// guest gets an empty error alert and the task completes false at once.
	/// </summary>
	public static Task<bool> OpenInstantWin()
	{
		TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
		if (Configs.IsUserLogged)
		{
			InstantWinPage page = new InstantWinPage(Configs.GetCurrentUser().instant_win.id_instant_win);
			ControllerPage.PushNewRootPage(page);
			// The true result is set on a thread-pool task 500 ms after the push, so awaiting
			// callers resume after that delay.
			Task.Run(async () =>
			{
				await Task.Delay(500);
				tcs.TrySetResult(true);
			});
		}
		else
		{
			DisplayAlert("Errore", "", "Chiudi", AlertKind.Generic);
			tcs.TrySetResult(false);
		}
		return tcs.Task;
	}

	/// <summary>
	/// Same pattern as OpenInstantWin, with the account page opened on the Prize tab as root.
	/// </summary>
	public static Task<bool> OpenPrize()
	{
		TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
		if (Configs.IsUserLogged)
		{
			Page page = new AccountDetailPage(true, TabSelected.Prize).GetThemedPage();
			ControllerPage.PushNewRootPage(page);
			Task.Run(async () =>
			{
				await Task.Delay(500);
				tcs.TrySetResult(true);
			});
		}
		else
		{
			DisplayAlert("Errore", "", "Chiudi", AlertKind.Generic);
			tcs.TrySetResult(false);
		}
		return tcs.Task;
	}

	/// <summary>
	/// Same pattern, with a page showing the user's customer_code and codice_id as root.
	/// </summary>
	public static Task<bool> OpenScanMe()
	{
		TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
		if (Configs.IsUserLogged)
		{
			Page page = new CustomerCodePage(Configs.GetCurrentUser().customer_code, Configs.GetCurrentUser().codice_id).GetThemedPage();
			ControllerPage.PushNewRootPage(page);
			Task.Run(async () =>
			{
				await Task.Delay(500);
				tcs.TrySetResult(true);
			});
		}
		else
		{
			DisplayAlert("Errore", "", "Chiudi", AlertKind.Generic);
			tcs.TrySetResult(false);
		}
		return tcs.Task;
	}

	/// <summary>
	/// Needs both community support and a logged-in user. Otherwise it completes false.
	/// </summary>
	public static Task<bool> OpenCommunityIntro()
	{
		TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
		if (Configs.HasCommunity && Configs.IsUserLogged)
		{
			Page page = new CommunityIntroPage().GetThemedPage();
			ControllerPage.PushNewRootPage(page);
			Task.Run(async () =>
			{
				await Task.Delay(500);
				tcs.TrySetResult(true);
			});
		}
		else
		{
			DisplayAlert("Errore", "", "Chiudi", AlertKind.Generic);
			tcs.TrySetResult(false);
		}
		return tcs.Task;
	}

	/// <summary>
	/// Unlike the others, this opens delivery preferences as a modal navigation page coloured with
	/// the first main and text colours. It depends only on ShowPreferenceConsegna, not on login.
	/// </summary>
	public static Task<bool> OpenPreferencesConsegna()
	{
		TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
		if (Configs.ShowPreferenceConsegna)
		{
			NavigationPage page = new NavigationPage(new PreferencesConsegna(false, false, null))
			{
				BarBackgroundColor = Configs.MainColors[0],
				BarTextColor = Configs.TextColors[0]
			};
			ControllerPage.OpenModalPage(page);
			Task.Run(async () =>
			{
				await Task.Delay(500);
				tcs.TrySetResult(true);
			});
		}
		else
		{
			DisplayAlert("Attenzione", "Non ti è consentito eseguire questa operazione...", "Chiudi", AlertKind.Generic);
			tcs.TrySetResult(false);
		}
		return tcs.Task;
	}

	public static Task<bool> OpenAdminPanel()
	{
		TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
		// Access is granted to a retailer admin, or to a user whose id_vetrina is 0 when showcases
		// are enabled. The second test reads the current user, so a user must exist when the first
		// test fails.
		if ((Configs.IsRetailer && Configs.IsAdmin) || (Configs.GetCurrentUser().id_vetrina == 0 && Configs.IsVetrineEnabled))
		{
			if (Configs.IsDemo)
			{
				// In demo mode the demo is reset first, and the task source goes to
				// OnAdminDemoReset together with the reset outcome.
				Action<bool> onReset = success => OnAdminDemoReset(tcs, success);
				ResetDemo(onReset);
			}
			else
			{
				// Outside demo mode the admin page becomes root and the menu switches to admin
				// activities. The task source is then handed to CompleteAdminPanelOpening on the
				// thread pool.
				ControllerPage.PushNewRootPage(new AdminPage());
				MenuPage.ShowAdminActivities = true;
				Task.Run(() => CompleteAdminPanelOpening(tcs));
			}
		}
		else
		{
			DisplayAlert("Attenzione", "Non ti è consentito eseguire questa operazione...", "Chiudi", AlertKind.Generic);
			tcs.TrySetResult(false);
		}
		return tcs.Task;
	}

	/// <summary>
	/// Asks for the table QR code, then shows a scanner page behind CheckLogin. The scanned text is
	/// routed through the app's HandleOpenUrl.
	/// </summary>
	public static async void HandleQrCodeScann()
	{
		await DisplayAlert("Qr Code richiesto", "Inquadra il qr code sul tavolo", "OK", AlertKind.Success);
		QrCodeOverlay overlay = new QrCodeOverlay("Inquadra il QR-Code sul tuo tavolo");
		QRScannerPage scanPage = new QRScannerPage(overlay)
		{
			BackgroundColor = Color.Black
		};
		// Scanning stops right away on the callback thread, while popping the scanner and handling
		// the URL are posted to the main thread.
		scanPage.OnScanResult += delegate(Result result)
		{
			Device.BeginInvokeOnMainThread(async delegate
			{
				ControllerPage.PopBack(true);
				((Prometheus)Application.Current).HandleOpenUrl(result.Text, false, false);
			});
			scanPage.IsScanning = false;
		};
		((Page)scanPage).Disappearing += new EventHandler(delegate(object sender, EventArgs e)
		{
			overlay.AbortProgression = true;
		});
		GenericHelpers.CheckLogin((Page)scanPage, true);
	}

	/// <summary>
	/// Posts table_id in the same dictionary as the action, not in a second one. A table with a
	/// password, or a guest user, gets the check-in popup, and a logged-in user at an open table is
	/// checked in directly.
	/// </summary>
	public static async void GetTable(string id_table)
	{
		AppIsLoading = true;
		HttpHelper helper = new HttpHelper();
		helper.Post<UserTavoliHttpResponse>("api_user_tavolo.php", new Dictionary<string, string>
		{
			{
				"action",
				"get_table_info"
			},
			{
				"table_id",
				id_table
			}
		});
		helper.OnResult += async delegate(object _, EventArgs e)
		{
			AppIsLoading = false;
			HttpHelperEventArgs<UserTavoliHttpResponse> args = (HttpHelperEventArgs<UserTavoliHttpResponse>)e;
			UserTavoliHttpResponse response = args.response;
			if (response.Success == 1)
			{
				// hasPassword tells the popup whether it must ask for the table password.
				if (!string.IsNullOrEmpty(response.password) || !Configs.IsUserLogged)
				{
					bool hasPassword = false;
					if (!string.IsNullOrEmpty(response.password))
					{
						hasPassword = true;
					}
					IPopup popup = new CheckinTable(id_table, response.logo, hasPassword).GetThemedPopup();
					// The popup is registered as non-blocking through the IPopupHelper that the
					// application implements.
					popup.isBlocking = false;
					((IPopupHelper)Application.Current).RegisterPopup(popup);
				}
				else
				{
					MakeTableCheckIn(id_table);
				}
			}
			else
			{
				await DisplayAlert(Valsaria.Resources.Strings.Get("Error"), response.Error, "Ok", AlertKind.Error);
			}
		};
		helper.OnError += delegate(object sender, Exception e)
		{
			AppIsLoading = false;
			DisplayUnknownError(e);
		};
	}
}
