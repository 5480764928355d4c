/*
 * Edits the live settings held in a shared Setting object. Every control is created from the
 * current values, but OneToOne and RtmpConfigured decide which of them appear; hidden controls
 * still exist and are written back with their starting values on save. Save copies every control
 * into the Setting and then raises OnSave. The search and push buttons only raise OnSearch and
 * OnPush and leave the work to whoever owns the page.
 */
using System;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.Videocall.Views
{
    /// <summary>
    /// Edits the host's settings. The switches start from SettingIniziale and are written back
    /// into it only on save, so closing the page leaves the settings untouched.
    /// </summary>
    public class LiveVideoSettingsPage : LoadingPage
    {
        public bool isModal { get; set; }
        public Setting SettingIniziale { get; set; }
        public EventHandler OnSave { get; set; }
        public EventHandler OnPush { get; set; }
        public EventHandler OnSearch { get; set; }

        public LiveVideoSettingsPage(Setting setting)
        {
            SettingIniziale = setting;
            Title = "Impostazioni";
            BackgroundColor = Color.White;

            var partecipa = new Switch { IsToggled = setting.PartecipaEnabled };
            var partecipaLive = new Switch { IsToggled = setting.PartecipaLive };
            var partecipaDicitura = new Entry { Placeholder = "Testo del pulsante Partecipa", Text = setting.PartecipaDicitura };
            var accept = new Switch { IsToggled = setting.AcceptEnabled };
            var callToAction = new Switch { IsToggled = setting.CallToActionEnabled };
            var callToActionDicitura = new Entry { Placeholder = "Testo della call to action", Text = setting.CallToActionDicitura };
            var callToActionUrl = new Entry { Placeholder = "Link", Keyboard = Keyboard.Url, Text = setting.CallToActionUrl };
            var rtmp = new Switch { IsToggled = setting.RtmpEnabled };

            var stack = new StackLayout { Padding = 15, Spacing = 10 };
            // Participation, live speaking and auto-accept rows are added only when the call is
            // not one-to-one.
            if (!setting.OneToOne)
            {
                stack.Children.Add(Row("Richieste di partecipazione", partecipa));
                stack.Children.Add(Row("Parla in diretta", partecipaLive));
                stack.Children.Add(partecipaDicitura);
                stack.Children.Add(Row("Accetta automaticamente", accept));
            }
            stack.Children.Add(Row("Call to action", callToAction));
            stack.Children.Add(callToActionDicitura);
            stack.Children.Add(callToActionUrl);
            // The RTMP switch appears only when RtmpConfigured is set; otherwise rtmp keeps
            // RtmpEnabled, and saving writes that same value back.
            if (setting.RtmpConfigured)
                stack.Children.Add(Row("Trasmetti in RTMP", rtmp));

            // The text is built once here, so a customer chosen later through OnSearch does not
            // show on this page while it stays open.
            var cliente = new Label { Text = string.IsNullOrEmpty(setting.UserinCall) ? "Nessun cliente" : "Cliente: " + setting.UserinCall, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            var search = new Button { Text = "Cerca cliente" };
            search.Clicked += (sender, e) => OnSearch?.Invoke(this, EventArgs.Empty);
            stack.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, Children = { cliente, search } });

            var save = new Button { Text = "Salva" };
            save.Clicked += (sender, e) =>
            {
                // Each Opened flag takes the same value as its Enabled flag, so switching accept
                // on sets both AcceptEnabled and AcceptOpened to true, and switching it off sets
                // both to false.
                SettingIniziale.PartecipaEnabled = partecipa.IsToggled;
                SettingIniziale.PartecipaOpened = partecipa.IsToggled;
                SettingIniziale.PartecipaLive = partecipaLive.IsToggled;
                SettingIniziale.PartecipaDicitura = partecipaDicitura.Text;
                SettingIniziale.AcceptEnabled = accept.IsToggled;
                SettingIniziale.AcceptOpened = accept.IsToggled;
                SettingIniziale.CallToActionEnabled = callToAction.IsToggled;
                SettingIniziale.CallToActionOpened = callToAction.IsToggled;
                SettingIniziale.CallToActionDicitura = callToActionDicitura.Text;
                SettingIniziale.CallToActionUrl = callToActionUrl.Text;
                SettingIniziale.RtmpEnabled = rtmp.IsToggled;
                SettingIniziale.RtmpOpened = rtmp.IsToggled;
                // OnSave fires only after every field has been written, so handlers read the final
                // values from SettingIniziale.
                OnSave?.Invoke(this, EventArgs.Empty);
            };
            stack.Children.Add(save);

            // The button that notifies everyone appears only outside one-to-one calls.
            if (!setting.OneToOne)
            {
                var push = new Button { Text = "Invia notifica a tutti" };
                push.Clicked += (sender, e) => OnPush?.Invoke(this, EventArgs.Empty);
                stack.Children.Add(push);
            }

            InnerContent = new ScrollView { Content = stack };
        }

        /// <summary>
        /// Lays out a caption and a control side by side, with the caption taking the spare width.
        /// </summary>
        static View Row(string text, View control)
        {
            return new StackLayout { Orientation = StackOrientation.Horizontal, Children = { new Label { Text = text, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand }, control } };
        }
    }
}
