/*
 * Shows one survey question, lists its answers, and tracks the chosen answer plus an optional free
 * text. Setting Domanda resets both the choice and the text. Choosing an answer whose libera is
 * "1" reveals the text editor. The previous and next events are forwarded straight to the buttons,
 * so the code that drives the survey reads SelectedAnswer and TestoLibera when it handles them.
 */
using System;
using Prometheus.Core.Entities;
using Xamarin.Forms;
using Valsaria.UI.Pages;
using Strings = Prometheus.FirstTheme.Resources.Strings;

namespace Prometheus.FirstTheme.Activity
{
    /// <summary>
    /// One question with its answers; a free answer (libera "1") shows a text box.
    /// </summary>
    public partial class SurveyAnswerPage : LoadingPage, ISurveyAnswerPage
    {
        public event EventHandler PrevButtonClicked
        {
            add { PrevButton.Clicked += value; }
            remove { PrevButton.Clicked -= value; }
        }

        public event EventHandler NextButtonClicked
        {
            add { NextButton.Clicked += value; }
            remove { NextButton.Clicked -= value; }
        }

        Question _domanda;

        /// <summary>
        /// Setting a question shows it and clears the previous choice.
        /// </summary>
        public Question Domanda
        {
            get { return _domanda; }
            set
            {
                _domanda = value;
                // Clearing the selection also hides the free-text editor.
                SelectedAnswer = null;
                // Clears the text so the previous question's text is not carried over.
                TestoLibera = null;
                QuestionLabel.Text = value?.testo;
                listView.ItemsSource = value?.risposte;
            }
        }

        Answer _selectedAnswer;

        public Answer SelectedAnswer
        {
            get { return _selectedAnswer; }
            set
            {
                _selectedAnswer = value;
                // Only "1" shows the editor; any other value, or no answer, hides it. Hiding keeps
                // the typed text, so TestoLibera still returns it.
                FreeTextEditor.IsVisible = value != null && value.libera == "1";
            }
        }

        public string TestoLibera
        {
            get { return FreeTextEditor.Text; }
            set { FreeTextEditor.Text = value; }
        }

        public SurveyAnswerPage(Question domanda)
        {
            InitializeComponent();
            PrevButton.Text = Strings.Get("Previous");
            NextButton.Text = Strings.Get("Next");
            PrevButton.MainColor = NextButton.MainColor = Configs.MainColors[0];
            Domanda = domanda;
        }

        void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The as cast yields null for a cleared selection, which hides the editor.
            SelectedAnswer = e.SelectedItem as Answer;
        }
    }
}
