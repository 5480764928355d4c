/*
 * Builds the account detail screen and connects its buttons to server calls for logout, unlocking
 * edits with the current password, editing name, surname and email, and opening the custom fields
 * editor. Unlocking runs in order: LoadConf asks the server for a check, then shows the password
 * popup, and _checkForCurrentPassword posts the password and unlocks the page on success.
 * _editFields later sends the stored _password with the edited fields, so it relies on that unlock
 * step having run first. Each request uses its own HttpHelper and reports through OnResult or
 * OnError, and both handlers clear the loading state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prometheus.Core;
using Prometheus.Core.Entities;
using Prometheus.Core.HttpResponses;
using Prometheus.Core.Social.Facebook;
using Prometheus.Core.Utils;
using Prometheus.FirstTheme.User;
using Prometheus.Navigation;
using Xamarin.Forms;
using DependencyService = Xamarin.Forms.DependencyService;
using Strings = Valsaria.Resources.Strings;
using Strings1 = Prometheus.Resources.Strings;
using Strings2 = Prometheus.FirstTheme.Resources.Strings;
using FirstThemeAccountDetailPage = Prometheus.FirstTheme.User.NewAccountDetailPage;
using FirstThemeCheckPasswordPopup = Prometheus.User.Popups.CheckPasswordPopup;
using FirstThemeEditFieldsPopup = Prometheus.User.Popups.EditFieldsPopup;
using Valsaria.EventsArgs;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Themes;
using Valsaria.Utils;

namespace Prometheus.User {

	public class AccountDetailPage : IThemedPage {

		/// <summary>
		/// Holds the password typed into the check popup; it is stored before the server confirms
		/// it, and it stays null until a non-blank password is submitted.
		/// </summary>
		private string _password;

		private TabSelected _tabToSelected { get; set; }

		private bool CanOpenMenu { get; set; }
		
		/// <summary>
		/// Both values are only stored here and passed to the themed page that GetThemedPage
		/// creates.
		/// </summary>
		public AccountDetailPage(bool canOpenMenu = false, TabSelected tabToSelected = TabSelected.ProfileDetail) {
			CanOpenMenu  = canOpenMenu;
			_tabToSelected = tabToSelected;
		}
		
		/// <summary>
		/// A blank or whitespace-only password shows an error without any request. Otherwise the
		/// password is posted to the check endpoint, and on success the page is unlocked and the
		/// popup's OnDismiss is raised.
		/// </summary>
		private async void _checkForCurrentPassword( FirstThemeAccountDetailPage accountDetailPage, IPopupForResult<string> checkPasswordPopup, string password) {
			accountDetailPage.IsLoading = true;
			// Awaiting a short delay hands control back before the request is built, so the
			// loading state set just above can take effect first.
			await System.Threading.Tasks.Task.Delay(1);
			if (!string.IsNullOrWhiteSpace(password)) {
				_password = password;
				var postParams = new Dictionary<string, string> {
					{"password", _password}
				};
				var url = "api_user_check_password.php";
				var httpHelper = new HttpHelper();
				httpHelper.Post<HttpResponse>(url, null, postParams);
				httpHelper.OnResult += (sender, e) => {
					accountDetailPage.IsLoading = false;
					var httpHelperEventArgs = (HttpHelperEventArgs<HttpResponse>)e;
					var httpResponse = httpHelperEventArgs.response;
					// Only Success == 1 counts as success; any other value shows the server's
					// message, with the invalid-password text as fallback.
					if (httpResponse.Success == 1) {
						accountDetailPage.Unlock();
						if (checkPasswordPopup.OnDismiss != null) {
							checkPasswordPopup.OnDismiss(this, new EventArgs());
						}
					} else {
						accountDetailPage.DisplayAlert($"{Strings.Get("Error")}!", httpResponse.GetFormattedErrorMessage(Strings.Get("InvalidPasswordError")), "OK");
					}
				};
				httpHelper.OnError += (sender, e) => {
					accountDetailPage.IsLoading = false;
					Prometheus.DisplayUnknownError(e);
				};
			} else {
				accountDetailPage.IsLoading = false;
				await accountDetailPage.DisplayAlert($"{Strings.Get("Error")}!", $"{Strings.Get("InvalidPasswordError")}.", "OK");
			}
		}

		/// <summary>
		/// Validates the popup's visible fields and posts them with action=modify plus the stored
		/// password. On success the page shows the returned user, which is also saved locally.
		/// </summary>
		private async void _editFields(FirstThemeAccountDetailPage accountDetailPage, IPopupForResult<bool> editFieldsPopup) {
			accountDetailPage.IsLoading = true;
			await System.Threading.Tasks.Task.Delay(1);
			// The cast throws if the popup does not implement IFormManager.
			IFormManager formManager = (IFormManager)editFieldsPopup;
			var fields = formManager.GetFields(editFieldsPopup.Content, SelectionCriteria.OnlyVisible);
			var result = formManager.CheckFields(fields, true);
			if (result.IsValid) {
				var postParams = formManager.FieldsToDictionary(fields);
				// The edit request is authenticated with the password checked during unlock; if no
				// unlock happened, null is sent here.
				postParams.Add("password", _password);
				var url = "api_user_register.php";
				var getParams = new Dictionary<string, string> {
					{"action", "modify"}

				};
				var httpHelper = new HttpHelper();
				httpHelper.Post<RegistrationHttpResponse>(url, getParams, postParams);
				httpHelper.OnResult += (sender, e) => {
					accountDetailPage.IsLoading = false;
					var httpHelperEventArgs = (HttpHelperEventArgs<RegistrationHttpResponse>)e;
					var httpResponse = httpHelperEventArgs.response;
					if (httpResponse.Success == 1) {
						accountDetailPage.Refresh(httpResponse.User);
						Configs.SaveCurrentUser(httpResponse.User);
						// Sending a new password ends the unlocked session, so the page is locked
						// again and the next edit needs a fresh password check.
						if (postParams.ContainsKey("nuova_password")) {
							accountDetailPage.Lock();
						}
					} else {
						accountDetailPage.DisplayAlert($"{Strings.Get("Error")}!", httpResponse.GetFormattedErrorMessage(), "OK");
					}
				};
				httpHelper.OnError += (sender, e) => {
					accountDetailPage.IsLoading = false;
					Prometheus.DisplayUnknownError(e);
				};
			} else {
				accountDetailPage.IsLoading = false;
				await accountDetailPage.DisplayAlert($"{Strings.Get("Error")}!", $"{result.Message}.", "OK");
			}
		}

		/// <summary>
		/// Loads the editable custom fields. A non-empty list opens a MissingFieldsPage in
		/// "account" mode with the returned conditional values; a null or empty list shows a
		/// nothing-to-modify error.
		/// </summary>
		private async void _initializeEditCustomFieldsPage(FirstThemeAccountDetailPage accountDetailPage) {
			accountDetailPage.IsLoading = true;
			await System.Threading.Tasks.Task.Delay(1);
			var getParams = new Dictionary<string, string> {
				{"action", "get"},
				{"subaction", "edit"}
			};
			var url = "api_user_fields_v2.php";
			var httpHelper = new HttpHelper();
			httpHelper.Get<MissingFieldsHttpResponse>(url, getParams, null, true);
			httpHelper.OnResult += (sender, e) => {
				var httpHelperEventArgs = (HttpHelperEventArgs<MissingFieldsHttpResponse>)e;
				var httpResponse = httpHelperEventArgs.response;
				if (httpResponse.Success == 1) {
					var missingFields = httpResponse.MissingFields;
					if (missingFields != null && missingFields.Count > 0) {
	                    var missingFieldsPage = new MissingFieldsPage {
	                        Title = Strings1.Get("AccountFieldsTitle"),
	                        Mode = "account"
	                    };
	                    var page = missingFieldsPage.GetThemedPage(missingFields, httpResponse.valori_condizionali_campi);
						ControllerPage.PushNewPage(page);
					} else {
						accountDetailPage.DisplayAlert($"{Strings.Get("Error")}!", Strings2.Get("NothingToModify"), "OK");
					}
					// The loading state is cleared only after the page push or the alert, so it
					// stays on while navigation starts.
					accountDetailPage.IsLoading = false;
				} else {
					accountDetailPage.IsLoading = false;
					accountDetailPage.DisplayAlert($"{Strings.Get("Error")}!", httpResponse.GetFormattedErrorMessage(), "OK");
				}
			};
			httpHelper.OnError += (sender, e) => {
				accountDetailPage.IsLoading = false;
				Prometheus.DisplayUnknownError(e);
			};
		}

		/// <summary>
		/// Returns false at once when no user is logged in. Otherwise the task completes with true
		/// once the server call reports either a result or an error.
		/// </summary>
		public static Task logout() {
			var tcs = new TaskCompletionSource<bool>();
			if(Configs.IsUserLogged) {
				var httpHelper = new HttpHelper();
				httpHelper.JsonPost<HttpResponse>("api_user_logout.php", new Dictionary<string, string>(), new Dictionary<string, string>());
				httpHelper.OnResult += (sender, e) => {
					tcs.TrySetResult(true);
				};
				httpHelper.OnError += (sender, e) => {
					tcs.TrySetResult(true);
				};

				// Local session data is cleared right away, without waiting for the server's
				// logout reply.
				UserPreferences.Save("logged", false);
            	Configs.Token = null;
				DependencyService.Get<IFacebookLoginService>().Logout();
				
				if (Configs.IsLoginBinding) {
                	Configs.ShowMenu = false;
				}
				UserPreferences.JsonSave<Core.Entities.User>("user", null);
				Configs.DaLeggereNotifiche = 0;
				FirstTheme.Product.NewBookPage.SelectedCliente = null;
				// Menu refresh and the return to the root page are queued on the main thread,
				// because they change the UI.
				Device.BeginInvokeOnMainThread(() => {
	                ControllerPage.RefreshMenu();
                    ControllerPage.ReturnToRootPage(false, false);
				});
				
				// Configuration is rebuilt and user data reloaded after the session fields above
				// have been reset.
				Configs.Initialize();
				Prometheus.LoadUserData();
			} else {
				tcs.TrySetResult(false);
			}
			return tcs.Task;
		}

		/// <summary>
		/// The args are not read. Logout runs only after the user confirms the dialog, and an
		/// unlock request starts the LoadConf flow.
		/// </summary>
		public Page GetThemedPage(params object[] args) {
			var themeToLoad = Configs.CurrentTheme;
			var firstThemeAccountDetailPage = new FirstThemeAccountDetailPage(CanOpenMenu, _tabToSelected);
			firstThemeAccountDetailPage.LogoutButtonClicked += async (sender, eventArgs) => {
				if (await Prometheus.DisplayAlert("Logout", "Sei sicuro di voler eseguire il logout?", "Logout", "Annulla", AlertKind.Generic)) {
					await logout();
				}
			};
			firstThemeAccountDetailPage.UnlockButtonClicked += (sender, eventArgs) => LoadConf(firstThemeAccountDetailPage);
			firstThemeAccountDetailPage.EditCustomFieldsButtonClicked += (sender, eventArgs) => _initializeEditCustomFieldsPage(firstThemeAccountDetailPage);
			firstThemeAccountDetailPage.FieldsButtonClicked += (sender, eventArgs) => {
				// The popup opens with fields prefilled from the saved user; only a true result
				// from it triggers the save in _editFields.
				var firstThemeEditFieldsPopup = Instantiator.GetThemedPopup<FirstThemeEditFieldsPopup, bool>(SetCurrentValue(eventArgs.Fields));
				firstThemeEditFieldsPopup.OnResult = (o, resultEventArgs) => {
					if (resultEventArgs.Result) {
						_editFields(firstThemeAccountDetailPage, firstThemeEditFieldsPopup);
					}
				};
				ControllerPage.ShowPopup(firstThemeEditFieldsPopup);
			};
			return firstThemeAccountDetailPage;
		}
		/// <summary>
		/// Fills tagged fields from the current user: "nome_utente", "cognome_utente" and "email"
		/// get the matching user values, and other tags keep their values. For example, a field
		/// tagged "email" is set to user.email. A null or empty list is returned unchanged.
		/// </summary>
		private IList<View> SetCurrentValue(IList<View> fields) {
			if (fields != null && fields.Count > 0) {
				var user = Configs.GetCurrentUser();
				foreach (var field in fields) {
					if (field is ITaggedField taggedField) {
						switch (taggedField.Tag) {
							case "nome_utente":
								taggedField.Value = user.nome_utente;
								break;
							case "cognome_utente":
								taggedField.Value = user.cognome_utente;
								break;
							case "email":
								taggedField.Value = user.email;
								break;
						}
					}
				}
			}
			return fields;
		}
		/// <summary>
		/// Uses the app-wide loading flag instead of the page's. It sends action=check with
		/// check_password=true, and only a successful reply opens the password popup, whose result
		/// goes to _checkForCurrentPassword.
		/// </summary>
		private void LoadConf(FirstThemeAccountDetailPage accountDetailPage){
			Prometheus.AppIsLoading = true;
			Dictionary<string, string> getParams = new Dictionary<string, string>();
			getParams.Add("action", "check");
			getParams.Add("check_password", "true");
			var url = "api_user_fields_v2.php";
			var httpHelper = new HttpHelper();
			httpHelper.Get<MissingFieldsHttpResponse>(url, getParams, null, true);
			httpHelper.OnResult += (s, ev) => {
				var httpHelperEventArgs = (HttpHelperEventArgs<MissingFieldsHttpResponse>)ev;
				var httpResponse = httpHelperEventArgs.response;
				Prometheus.AppIsLoading = false;
				if (httpResponse.Success == 1) {
					var firstThemeCheckPasswordPopup = Instantiator.GetThemedPopup<FirstThemeCheckPasswordPopup, string>();
					firstThemeCheckPasswordPopup.OnResult += (o, resultEventArgs) => _checkForCurrentPassword(accountDetailPage, firstThemeCheckPasswordPopup, resultEventArgs.Result);
					ControllerPage.ShowPopup(firstThemeCheckPasswordPopup);
				} else {
					Prometheus.DisplayAlert($"{Strings.Get("Error")}!", httpResponse.GetFormattedErrorMessage(), "OK", AlertKind.Error);
				}
			};
			httpHelper.OnError += (s, ev) => {
				Prometheus.AppIsLoading = false;
				Prometheus.DisplayUnknownError(ev);
			};
		}
	}
}
