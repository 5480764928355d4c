/*
 * Exception whose message can be shown directly as a page: a centered label holding the message,
 * with an optional title.
 */
using System;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Valsaria.Errors
{
    public class VisualizableException : Exception
    {
        public string Title;
        public Page Page
        {
            get
            {
                var page = new ContentPage
                {
                    Title = Title,
                    Content = new Label
                    {
                        Text = Message,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                    },
                };
                // Each read builds a new page. A non-blank Title wraps it in
                // Valsaria.UI.Pages.NavigationPage, while a blank or null title returns the bare
                // ContentPage.
                return !string.IsNullOrWhiteSpace(Title) ? ((Page)new Valsaria.UI.Pages.NavigationPage(page)) : page;
            }
        }
        
        public VisualizableException(string errorMessage, string title = null) : base(errorMessage)
        {
            Title = title;
        }
    }
}
