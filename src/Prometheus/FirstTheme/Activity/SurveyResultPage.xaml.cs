/*
 * Builds the results view in code. For each question it adds a bold label, and for each of its
 * answers a text label followed by a progress bar.
 */
using System.Collections.Generic;
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Valsaria.UI.Pages;

namespace Prometheus.FirstTheme.Activity
{
    /// <summary>
    /// Each question with its answer counts and percentages.
    /// </summary>
    public partial class SurveyResultPage : LoadingPage
    {
        public SurveyResultPage(List<Question> domande)
        {
            InitializeComponent();
            foreach (var domanda in domande)
            {
                resultsStack.Children.Add(new Label { Text = domanda.FormattedText, FontAttributes = FontAttributes.Bold });
                // A question without risposte still gets its title, but no bars.
                if (domanda.risposte == null)
                    continue;
                foreach (var risposta in domanda.risposte)
                {
                    resultsStack.Children.Add(new Label { Text = risposta.FormattedText });
                    // perc is divided by 100 to fit the ProgressBar's 0 to 1 Progress range.
                    resultsStack.Children.Add(new ProgressBar { Progress = risposta.perc / 100, ProgressColor = Configs.MainColors[0] });
                }
            }
        }
    }
}
