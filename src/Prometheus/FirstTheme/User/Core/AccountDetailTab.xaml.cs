/*
 * Shows the account tab of the parent account page: the email, the registration date, an invite
 * button and a list of custom profile fields, with edit controls that stay hidden until the tab is
 * unlocked. The unlock button only forwards to the parent page's UnlockButtonCommitted, while Lock
 * and Unlock switch the edit controls. Custom fields are drawn by assigning _userFields and then
 * toggling IsLoadingCustomFields: true shows a spinner, and false rebuilds the list and sets
 * _canModifyMore. Unlock reads that flag, so the custom-fields edit button appears only if the
 * list was last built with at least one field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Prometheus.Core;
using Prometheus.UI.Forms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.EventsArgs;
using Valsaria.UI.Forms;
using Valsaria.UI.Widgets;

namespace Prometheus.FirstTheme.User.Core
{
	[XamlCompilation(XamlCompilationOptions.Skip)]
	public partial class AccountDetailTab : ContentView
	{
        /// <summary>
        /// Parent page kept so the unlock button's handler can forward the click to it.
        /// </summary>
        private NewAccountDetailPage parentPage { get; set; }

        /// <summary>
        /// One event covers both edit buttons: a handler added here is attached to the email button
        /// and the password button alike, so it receives clicks from either and has to tell them
        /// apart by sender or event args.
        /// </summary>
        public event EventHandler<FieldsButtonClickedEventArgs> FieldsButtonClicked
        {
            add
            {
                EmailEditButton.TaggedFieldsButtonClicked += value;
                PasswordEditButton.TaggedFieldsButtonClicked += value;
            }
            remove
            {
                // Removal skips a button that is null, so unsubscribing does not throw when a
                // button is missing.
                if (EmailEditButton != null)
                    EmailEditButton.TaggedFieldsButtonClicked -= value;
                if (PasswordEditButton != null)
                    PasswordEditButton.TaggedFieldsButtonClicked -= value;
            }
        }

        /// <summary>
        /// This event and the next are forwarded to a single button's Clicked event, so this tab
        /// adds no handling of its own.
        /// </summary>
        public event EventHandler DeleteButtonClicked
        {
            add => DeleteButton.Clicked += value;
            remove => DeleteButton.Clicked -= value;
        }

        public event EventHandler EditCustomFieldsButtonClicked
        {
            add => EditCustomFieldsButton.Clicked += value;
            remove => EditCustomFieldsButton.Clicked -= value;
        }

        public AccountDetailTab(NewAccountDetailPage page)
		{
			// The XAML must be loaded first, because every named control used below is created by
			// it.
			InitializeComponent ();

            parentPage = page;

            // SET UI
            UnlockButton.MainColor = Configs.MainColors[0];
            EditCustomFieldsButton.MainColor = Configs.MainColors[0];
            EmailFieldLabel.Text = $"{FirstTheme.Resources.Strings.Get("EmailAddressFieldLabel")}:";
            EmailField.Title = FirstTheme.Resources.Strings.Get("EmailAddressFieldLabel");
            PasswordFieldLabel.Text = $"{FirstTheme.Resources.Strings.Get("PasswordFieldLabel")}:";
            NewPasswordField.Title = FirstTheme.Resources.Strings.Get("NewPasswordField");
            CheckNewPasswordField.Title = FirstTheme.Resources.Strings.Get("MatchNewPasswordField");
            RegistrationDateFieldLabel.Text = $"{FirstTheme.Resources.Strings.Get("RegistrationDateField")}:";

            UnlockButton.Text = FirstTheme.Resources.Strings.Get("EditProfile");

            // Hack to avoid the editing of email and password without the unlock button
            EmailEditButton.IsEnabled = false;
            EmailEditButton.IsVisible = false;
            PasswordEditButton.IsEnabled = false;
            PasswordEditButton.IsVisible = false;

            // Set Colors
            Separator.BackgroundColor = Configs.MainColors[0];

            // Attach Event Handlers
            this.UnlockButton.Clicked += ( sender,  args) =>
            {
                // Unlocking the controls is left to Unlock, which this handler does not call.
                parentPage.UnlockButtonCommitted();
            };

            // Delete Button
            DeleteButton.Text = "Cancella il mio account";
            DeleteButton.MainColor = Xamarin.Forms.Color.Red;
            
            // Invite Button
            if (Configs.GetCurrentUser().is_agente)
            {
                InviteButton.Text = global::Prometheus.Resources.Strings.Get("InviteClient");
                InviteButton.Clicked += (sender, e) =>
                {
                    Prometheus.InvitaCliente();
                };
            }
            else
            {
                InviteButton.Text = global::Prometheus.Resources.Strings.Get("InviteFriend");
                InviteButton.Clicked += (sender, e) =>
                {
                    Prometheus.InvitaAmico();
                };
            }
            InviteButton.MainColor = Configs.MainColors[0];
            // When Configs.HasCashBackMultilivello is true, the invite button is hidden and
            // disabled, whatever label it got above.
            InviteButton.IsVisible = !Configs.HasCashBackMultilivello;
            InviteButton.IsEnabled = !Configs.HasCashBackMultilivello;
        }

        /// <summary>
        /// Returns the tab to read-only. It hides and disables both edit buttons and the
        /// custom-fields button, resets the button texts and shows the unlock button again.
        /// </summary>
        public void Lock()
        {
            EmailEditButton.IsEnabled = false;
            EmailEditButton.IsVisible = false;

            PasswordEditButton.IsEnabled = false;
            PasswordEditButton.IsVisible = false;

            EditCustomFieldsButton.IsVisible = false;
            EditCustomFieldsButton.IsEnabled = false;

            UnlockButton.Text = FirstTheme.Resources.Strings.Get("EditProfile");
            EditCustomFieldsButton.Text = FirstTheme.Resources.Strings.Get("EditFields");

            UnlockButton.IsVisible = true;
            UnlockButton.IsEnabled = true;
        }

        /// <summary>
        /// Mirror of Lock: it shows the email and password edit buttons and hides the unlock
        /// button. The custom-fields button follows _canModifyMore, so it stays hidden unless
        /// BuildCustomFieldsView last ran with a non-empty _userFields.
        /// </summary>
        public void Unlock()
        {
            EmailEditButton.IsEnabled = true;
            EmailEditButton.IsVisible = true;

            PasswordEditButton.IsEnabled = true;
            PasswordEditButton.IsVisible = true;

            EditCustomFieldsButton.IsVisible = _canModifyMore;
            EditCustomFieldsButton.IsEnabled = _canModifyMore;

            UnlockButton.IsVisible = false;
            UnlockButton.IsEnabled = false;

            UnlockButton.Text = FirstTheme.Resources.Strings.Get("EditProfile");
            EditCustomFieldsButton.Text = FirstTheme.Resources.Strings.Get("EditFields");
        }

        /// <summary>
        /// Only the email and the registration date are refreshed from the user entity.
        /// </summary>
        public void Refresh(global::Prometheus.Core.Entities.User newUserInfo)
        {
            email.Text = newUserInfo.email;
            // data_associazione must match yyyy-MM-dd HH:mm:ss exactly in the invariant culture,
            // and it is shown as dd/MM/yyyy HH:mm with the seconds dropped. A null, empty or
            // differently formatted value makes ParseExact throw, and the label falls back to a
            // placeholder.
            try
            {
                DateTime usefulValue = DateTime.ParseExact(
                    newUserInfo.data_associazione, "yyyy-MM-dd HH:mm:ss",
                    System.Globalization.CultureInfo.InvariantCulture);
                RegistrationDateLabel.Text = usefulValue.ToString("dd/MM/yyyy HH:mm");
            }
            catch (Exception)
            {
                RegistrationDateLabel.Text = "--/--/----";
            }

        }

        /// <summary>
        /// Fields drawn by BuildCustomFieldsView. Assign this before setting IsLoadingCustomFields
        /// to false, because the rebuild reads it at that moment.
        /// </summary>
        public IList<global::Prometheus.Core.Entities.MissingField> _userFields { get; set; }
        private bool _isLoadingCustomFields { get; set; } = false;
        public bool IsLoadingCustomFields
        {
            get { return this._isLoadingCustomFields; }
            // Setting true replaces the custom-fields area with a running spinner, followed by an
            // empty padded layout, and makes the area visible. Setting false rebuilds the area
            // from _userFields. Assigning the same value again repeats the work.
            set
            {
                _isLoadingCustomFields = value;
                if (_isLoadingCustomFields)
                {
                    // Create activity indicator
                    CustomFieldsView.Children.Clear();
                    StackLayout outerStackLayout = new StackLayout() { Padding = new Thickness(20) };
                    ActivityIndicator progressIndicator = new ActivityIndicator()
                    {
                        HeightRequest = 30,
                        WidthRequest = 30,
                        IsRunning = true,
                        Color = Xamarin.Forms.Color.Gray
                    };
                    CustomFieldsView.Children.Add(progressIndicator);
                    CustomFieldsView.Children.Add(outerStackLayout);

                    CustomFieldsView.IsVisible = true;
                }
                else
                {
                    BuildCustomFieldsView();
                }
            }
        }
        /// <summary>
        /// Set only by BuildCustomFieldsView, and true when at least one field was drawn. Unlock
        /// reads it to decide whether the custom-fields edit button appears.
        /// </summary>
        public bool _canModifyMore { get; set; } = false;
        private void BuildCustomFieldsView()
        {
            CustomFieldsView.Children.Clear();
            // With no fields, the area is hidden and _canModifyMore is cleared, so a later Unlock
            // keeps the custom-fields button hidden.
            if (_userFields == null || _userFields.Count == 0)
            {
                CustomFieldsView.IsVisible = false;
                this._canModifyMore = false;
                return;
            }

            this._canModifyMore = true;

            foreach (var questionario in _userFields)
            {
                string text = "";

                // Type is compared case-sensitively, and any type other than the three listed uses
                // the single Answer string.
                switch (questionario.Type)
                {
                    case "multifile":
                    case "multiselect":
                        // Non-blank answers are joined one per line, and Trim removes the final
                        // newline. For Answers "a", " ", "b" the text is "a\nb". If no answer is
                        // usable, the text stays empty and AddField shows "-".
                        if (questionario.Answers != null && questionario.Answers.Count > 0)
                        {
                            foreach (var s in questionario.Answers)
                            {
                                if (!String.IsNullOrWhiteSpace(s))
                                {
                                    text += s + "\n";
                                }
                            }
                        }
                        text = text.Trim();
                        break;

                    case "range":
                        // Builds two lines from the start and end values, with "-" for a blank
                        // one. A start of "10" and a blank end give "Da: 10\nA: -\n". Because of
                        // the prefixes, this text is never empty.
                        text = "Da: ";
                        if (!String.IsNullOrWhiteSpace(questionario.AnswerStartingValue))
                        {
                            text += questionario.AnswerStartingValue;
                        }
                        else
                        {
                            text += "-";
                        }

                        text += "\nA: ";
                        if (!String.IsNullOrWhiteSpace(questionario.AnswerEndingValue))
                        {
                            text += questionario.AnswerEndingValue;
                        }
                        else
                        {
                            text += "-";
                        }

                        text += "\n";
                        break;
                    default:
                        text = questionario.Answer;
                        break;
                }

                AddField(questionario.Name, text);
            }
        }

        /// <summary>
        /// Appends a title label and then a value label to the custom-fields area, so each field
        /// adds two children in that order. A null or empty value is shown as "-".
        /// </summary>
        private void AddField(string title, string value)
        {
            Label titleLabel = new Label()
            {
                Text = title + ":",
                FontSize = 17,
                TextColor = Xamarin.Forms.Color.Silver
            };
            // The font family string differs per platform. On platforms other than iOS and Android
            // it is null, which leaves the default font.
            titleLabel.FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;

            CustomFieldsView.Children.Add(titleLabel);

            if (String.IsNullOrEmpty(value))
                value = "-";

            Label valueLabel = new Label()
            {
                Text = value,
                FontSize = 20,
            };
            valueLabel.FontFamily = Device.RuntimePlatform == Device.iOS ? "Poppins-Regular" : Device.RuntimePlatform == Device.Android ? "Fonts/Poppins-Regular.ttf#Poppins-Regular" : null;

            CustomFieldsView.Children.Add(valueLabel);
        }
    }
}
