/*
 * Builds a pop-up form from a list of tagged fields supplied by the caller and reports the outcome
 * through OnDismiss. The constructor colours the header from the first configured main and text
 * colours, sets the title and button captions, and adds each field that is also a View to the Form
 * container. Submitting validates the fields read back from Form. On success their values go out
 * in a FilterEventArgs dictionary; otherwise a warning is shown. Dismissing raises OnDismiss with
 * null arguments, so handlers must check for null before reading FilterOptions.
 */
using System;
using System.Collections.Generic;
using Valsaria.UI.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Valsaria.UI.Pages;
using Prometheus;

namespace Prometheus.UI.Popups
{
    public partial class GenericFormPopUp : UI.Forms.XFFormPopup, IPopup
    {
        private List<ITaggedField> _fields { get; set; }

        public GenericFormPopUp(List<ITaggedField> fields, string title, string sumbmitTxt, string dismissTxt, string fachar)
        {
            InitializeComponent();
            HeaderFrame.BackgroundColor = Core.Configs.MainColors[0];
            HeaderFrame.BorderColor = Core.Configs.TextColors[0];
            UsersLabel.TextColor = Core.Configs.TextColors[0];
            UsersLabel.Text = fachar;
            titolo.Text = title;
            SubmitBtn.Text = sumbmitTxt;
            DismissBtn.Text = dismissTxt;

            this._fields = fields;
            
            // A null or empty list adds nothing to Form.
            if (fields != null && fields.Count > 0)
            {
                foreach (ITaggedField field in fields)
                {
                    // A field that is not also a View is kept in _fields but never placed on
                    // screen.
                    if (field is View feildView)
                    {
                        Form.Children.Add(feildView);
                    }
                }
            }
        }
        
        private void InsertClicked(object sender, EventArgs e)
        {
            // Values are collected from the Form container, not from _fields.
            List<ITaggedField> fields = GetFields(Form, SelectionCriteria.All);
            CheckResult checkResult = CheckFields(fields, false);

            if (checkResult.IsValid)
            {
                Dictionary<string, string> postParams = FieldsToDictionary(fields);
                OnDismiss?.Invoke(this,new FilterEventArgs(postParams));
            }
            else
            {
                // OnDismiss is not raised on this path, so the caller keeps waiting for a valid
                // submit or a dismiss.
                Prometheus.DisplayWarning("Inserisci tutte le informazioni richieste per continuare");
            }
        }
        
        private void DismissClicked(object sender, EventArgs e)
        {
            OnDismiss?.Invoke(this, null);
        }

        #region Public Methods
        #region IPopup implementation
        public int Priority { get; set; }
        public bool isBlocking { get; set; }
        public EventHandler OnDismiss { get; set; }
        /// <summary>
        /// Explicit implementation that exposes the page content to the popup host under the IPopup
        /// contract.
        /// </summary>
        View IPopup.Content => Content;
        public string UUID { get; set; }
        public bool SkipPopUpShowingRestrictions { get; set; }
        #endregion
        #endregion
    }
    /// <summary>
    /// Carries the submitted field values, keyed as FieldsToDictionary produces them, to the
    /// OnDismiss handler.
    /// </summary>
    public class FilterEventArgs : EventArgs
    {
        public Dictionary<string, string> FilterOptions { get; set; }

        public FilterEventArgs(Dictionary<string , string> filterOptions)
        {
            FilterOptions = filterOptions;
        }
    }
}
