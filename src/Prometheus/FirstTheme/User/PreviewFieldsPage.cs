/*
 * Page that lists the computed fields of a submitted form and, on confirm, hands the caller the
 * routing ids it needs to continue. Each visible field becomes a bold heading plus an answer line.
 * Each id is looked up in the POST parameters first and in the query parameters second.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Valsaria.UI.Widgets;

namespace Prometheus.FirstTheme.User
{
    /// <summary>
    /// Read-only preview of the fields the server computed from the submitted form. Confirming
    /// raises OnClose with the form ids as sender.
    /// </summary>
    public class PreviewFieldsPage : BaseContentPage
    {
        public event EventHandler OnClose;

        public PreviewFieldsPage(Dictionary<string, string> queryParams, Dictionary<string, string> postParams, List<MissingField> campi)
        {
            var stack = new StackLayout { Padding = 20, Spacing = 10 };
            if (campi != null)
                foreach (var campo in campi)
                {
                    // Only a Hide of exactly true skips a field. A null campi list yields a page
                    // that holds the confirm button alone.
                    if (campo.Hide == true)
                        continue;
                    stack.Children.Add(new Label { Text = campo.Intestazione, FontAttributes = FontAttributes.Bold });
                    // Answer and unit are joined with a space, e.g. Answer "12" and Simbolo "kg"
                    // give "12 kg". An empty Simbolo leaves a trailing space after the answer.
                    stack.Children.Add(new Label { Text = $"{campo.Answer} {campo.Simbolo}" });
                }

            var confirmButton = new RoundButton { Text = Valsaria.Resources.Strings.Get("Confirm"), MainColor = Configs.MainColors[0] };
            confirmButton.Clicked += (sender, e) =>
            {
                var closeParams = new Dictionary<string, string>
                {
                    { "go_to_form", Value(postParams, queryParams, "go_to_form") },
                    { "id_form_iscritti", Value(postParams, queryParams, "id_form_iscritti") },
                    { "from_id_form_iscritto", Value(postParams, queryParams, "from_id_form_iscritto") }
                };
                OnClose?.Invoke(closeParams, e);
            };
            stack.Children.Add(confirmButton);
            InnerContent = stack;
        }

        /// <summary>
        /// Returns the key's value from first, then from second. It returns "" when neither
        /// dictionary holds the key or both are null, so closeParams always carries all three keys.
        /// </summary>
        static string Value(Dictionary<string, string> first, Dictionary<string, string> second, string key)
        {
            if (first != null && first.TryGetValue(key, out string value))
                return value;
            if (second != null && second.TryGetValue(key, out value))
                return value;
            return "";
        }
    }
}
