/*
 * Builds a registration form from two list sections: a field section and a footer holding the
 * submit button. The field section has name, surname, email, password and confirmation, plus a
 * friend-code, agent-code or community row when configuration enables it, and a required privacy
 * row. When at least two constructor arguments are passed, a disabled row for the given
 * id_vetrina/titolo_vetrina is added at the top. The page sends nothing itself. Callers subscribe
 * to RegistrationSubmitButtonClicked, call CheckFields to validate, then call FieldsToDictionary
 * to collect the values.
 */
using System;
using System.Collections.Generic;
using Prometheus.FirstTheme.User.Core;
using Prometheus.FirstTheme.Product.Core;
using Lorvara;
using Lorvara.Core.Models;
using Lorvara.Core.Models.Interfaces;
using Valsaria.Utils;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prometheus.Core;

namespace Prometheus.FirstTheme.User
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegistrationPage : LoadingPage
    {
        private string _firstPassword;
        private string _secondPassword;

        /// <summary>
        /// Subscriptions are forwarded to the button's Clicked event, so handlers receive the
        /// button as sender, not the page.
        /// </summary>
        public event EventHandler RegistrationSubmitButtonClicked
        {
            add { RegistrationButton.Clicked += value; }
            remove { RegistrationButton.Clicked -= value; }
        }
        /// <summary>
        /// When the form is opened with id_vetrina, this first holds the shop row and is then
        /// reassigned to the name field; after construction it always refers to the name field.
        /// </summary>
        public LorvaraTextObject name { get; set; }
        public LorvaraTextObject surname { get; set; }
        public LorvaraTextObject mail { get; set; }
        public LorvaraTextObject password { get; set; }
        public LorvaraTextObject confirmPassword { get; set; }
        public LorvaraTextObject cardCode { get; set; }
        public LorvaraTextObject friendCode { get; set; }
        public LorvaraTextObject agentCode { get; set; }
        public LorvaraCustomViewObject privacyField { get; set; }
        public LorvaraCustomViewObject communityField { get; set; }
        CommunityView communityView { get; set; }
        PrivacyView privacyView { get; set; }
        /// <summary>
        /// Created by the initializer before the constructor body runs, so the event accessors can
        /// use it at once.
        /// </summary>
        public BorderedButton RegistrationButton { get; set; } = new BorderedButton
        {
            MainColor = Color.Green,
            Margin = new Thickness(0, 16, 0, 0),
            Text = FirstTheme.Resources.Strings.Get("RegistrationSubmitButtonLabel")
        };
        bool privacyShown { get; set; }

        /// <summary>
        /// Rows are added to this list in order, and that order is the order shown on screen.
        /// </summary>
        public ILorvaraListViewSection Section { get; set; } = new FormListViewSection()
        {
            DataSource = new List<ILorvaraListViewItem>()
        };
        public ILorvaraListViewSection FooterSection { get; set; } = new FormListViewSection()
        {
            DataSource = new List<ILorvaraListViewItem>(),
            SectionTitle = ""
        };

        string id_vetrina = "";
        string titolo_vetrina = "";
        /// <summary>
        /// The first two arguments are cast to string, so a non-string there throws
        /// InvalidCastException; with fewer than two arguments both values stay empty.
        /// </summary>
        public RegistrationPage(params object[] argomenti)
        {
            InitializeComponent();
            DidAppear += (sender, args) =>
            {

            };

            List<ILorvaraListViewSection> sections = new List<ILorvaraListViewSection>();
            sections.Add(Section);

            Section.SectionTitle = FirstTheme.Resources.Strings.Get("RegistrationTitle");

            if (argomenti.Length > 1)
            {
                id_vetrina = (string) argomenti[0];
                titolo_vetrina = (string)argomenti[1];   
            }




            // The shop row is display-only: disabled, not required, and labelled with a fixed
            // prefix plus titolo_vetrina.
            if (id_vetrina != "")
            {
                name = new LorvaraTextObject()
                {
                    Tag = "nome_vetrina",
                    Text = "NEGOZIO: " + titolo_vetrina,
                    IsEnabled = false,
                    IsNecessary = false

                   
                };
                ((IList<ILorvaraListViewItem>)Section.DataSource).Add(name);

            }




            name = new LorvaraTextObject()
            {
                Tag = "nome_utente",
                Text = FirstTheme.Resources.Strings.Get("NameFieldLabel"),
                NecessaryLabel = FirstTheme.Resources.Strings.Get("FieldRequired")
            };
            ((IList<ILorvaraListViewItem>)Section.DataSource).Add(name);

            surname = new LorvaraTextObject()
            {
                Tag = "cognome_utente",
                Text = FirstTheme.Resources.Strings.Get("SurnameFieldLabel"),
                NecessaryLabel = FirstTheme.Resources.Strings.Get("FieldRequired")
            };
            ((IList<ILorvaraListViewItem>)Section.DataSource).Add(surname);

            mail = new LorvaraTextObject()
            {
                Tag = "email",
                Text = FirstTheme.Resources.Strings.Get("EmailAddressFieldLabel"),
                NecessaryLabel = FirstTheme.Resources.Strings.Get("FieldRequired")
            };
            ((IList<ILorvaraListViewItem>)Section.DataSource).Add(mail);

            password = new LorvaraTextObject()
            {
                Tag = "password",
                Text = FirstTheme.Resources.Strings.Get("PasswordFieldLabel"),
                IsPassword = true,
                NecessaryLabel = FirstTheme.Resources.Strings.Get("FieldRequired")
            };
            ((IList<ILorvaraListViewItem>)Section.DataSource).Add(password);

            confirmPassword = new LorvaraTextObject()
            {
                Tag = "controllo_password",
                Text = FirstTheme.Resources.Strings.Get("MatchPasswordFieldLabel"),
                IsPassword = true,
                NecessaryLabel = FirstTheme.Resources.Strings.Get("FieldRequired")
            };
            ((IList<ILorvaraListViewItem>)Section.DataSource).Add(confirmPassword);

            if (global::Prometheus.Core.Configs.HasCashBackMultilivello || global::Prometheus.Core.Configs.HasCashBack)
            {
                // Optional, and prefilled from Configs.FromCodiceAmico; added when either
                // cash-back option is on.
                friendCode = new LorvaraTextObject()
                {
                    Tag = "code_amico",
                    Value = global::Prometheus.Core.Configs.FromCodiceAmico,
                    Text = FirstTheme.Resources.Strings.Get("FriendCodeFieldLabel"),
                    IsNecessary = false
                };
                ((IList<ILorvaraListViewItem>)Section.DataSource).Add(friendCode);
            }

            // The agent field is shown only when agent handling is enabled, the page was not
            // opened for a shop, and the whitelabel is not GARDARO. If any condition fails,
            // agentCode stays null.
            if (global::Prometheus.Core.Configs.GestioneAgenti && id_vetrina == "" && global::Prometheus.Core.Configs.Whitelabel != "GARDARO")
            {
                // Optional, and prefilled from Configs.FromCodiceAgente.
                agentCode = new LorvaraTextObject()
                {
                    Tag = "codice_agente",
                    Value = global::Prometheus.Core.Configs.FromCodiceAgente,
                    Text = FirstTheme.Resources.Strings.Get("AgentCodeFieldLabel"),
                    IsNecessary = false
                };
                ((IList<ILorvaraListViewItem>)Section.DataSource).Add(agentCode);
            }
            // Without community support communityView stays null, which FieldsToDictionary checks
            // for.
            if (global::Prometheus.Core.Configs.CurrentActivity.HasCommunity)
            {
                communityView = new CommunityView();
                communityField = new LorvaraCustomViewObject()
                {
                    IsNecessary = false,
                    CustomView = communityView,
                    Tag = "community_field",
                    NecessaryLabel = FirstTheme.Resources.Strings.Get("FieldRequired")
                };
                ((IList<ILorvaraListViewItem>)Section.DataSource).Add(communityField);
            }

            // The privacy row is always added and is the only custom row marked as required.
            privacyView = new PrivacyView();
            privacyView.IsRegisterDisclaimer = true;
            privacyField = new LorvaraCustomViewObject()
            {
                IsNecessary = true,
                CustomView = privacyView,
                Tag = "privacy",
                NecessaryLabel = FirstTheme.Resources.Strings.Get("FieldRequired")
            };
            ((IList<ILorvaraListViewItem>)Section.DataSource).Add(privacyField);

            StackLayout buttonContainer = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.End,
                Spacing = 16,
                Padding = new Thickness(10)
            };
            buttonContainer.Children.Add(RegistrationButton);

            // The button is wrapped as a custom-view row so it can sit in the footer section below
            // the fields.
            LorvaraCustomViewObject footerContainer = new LorvaraCustomViewObject()
            {
                CustomView = buttonContainer
            };
            ((IList<ILorvaraListViewItem>)FooterSection.DataSource).Add(footerContainer);

            sections.Add(FooterSection);

            FormListView.Sections = sections;
            // Sections must be assigned before the reload so the list builds from the full set of
            // rows.
            FormListView.ReloadListView(false);

            Prometheus.TrackEvent("Page: \"Registration Page\" visited (RegistrationPage)");
        }

        public Dictionary<string, string> FieldsToDictionary()
        {
            // Values are keyed by each row's Tag; the entries set below overwrite any same-named
            // keys.
            var result = FormListView.GetAllValues();

            // "community" is "1" only when the view exists and was accepted. It is "0" both when
            // community is off and when it was declined, and only the accepted case adds the two
            // text entries.
            if (communityView != null && communityView.CommunityAccepted)
            {
                result["community"] = "1";
                result["nome_community"] = communityView.Nomevisualizzato;
                result["presentazione_iscritto"] = communityView.PresentazioneTesto;
            }
            else
            {
                result["community"] = "0";
            }

            // Without a shop the key is still sent, with value "0".
            if (id_vetrina != "")
            {
                result["id_vetrina"] = id_vetrina;
            }
            else
            {
                result["id_vetrina"] = "0";
            }
            return result;
        }

        public CheckResult CheckFields()
        {
            CheckResult result;

            // Required fields are checked first, so a password mismatch is reported only once all
            // required fields pass. Example: "abc" and "abd" with everything filled in give
            // PasswordMismatchError.
            if (FormListView.CheckFields())
            {
                if (password.Value == confirmPassword.Value)
                {
                    result = new CheckResult(true);
                }
                else
                {
                    result = new CheckResult(false, FirstTheme.Resources.Strings.Get("PasswordMismatchError"));
                }
            }
            else
            {
                // This message comes from the Valsaria string resources, not the FirstTheme ones
                // used for the mismatch message.
                result = new CheckResult(false, Valsaria.Resources.Strings.Get("RequiredFieldsError"));
            }

            return result;
        }
    }
}
