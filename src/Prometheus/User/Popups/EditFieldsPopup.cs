/*
 * Theme factory that builds the edit-fields popup from a list of views passed as the first
 * argument and returns its boolean result source. Every theme value resolves to the first theme's
 * EditFieldsPopup.
 */
using System;
using System.Collections.Generic;
using Prometheus.Core;
using Xamarin.Forms;
using Valsaria.UI.Themes;
using EditFieldsPopup1 = Prometheus.FirstTheme.User.Popups.EditFieldsPopup;

namespace Prometheus.User.Popups
{
    public class EditFieldsPopup : Valsaria.UI.Themes.IThemedPopupForResult<bool>
    {
        public Valsaria.UI.Pages.IPopupForResult<bool> GetThemedPopup(params object[] args)
        {
            IList<View> views = new List<View>();
            if (args.Length > 0)
            {
                object sender = args[0];
                if (sender is IList<View> param)
                {
                    // The views are copied into a new list, so adding to or removing from the
                    // caller's list later does not affect the popup; the View objects themselves
                    // are shared.
                    for (int i = 0; i < param.Count; i++)
                    {
                        views.Add(param[i]);
                    }
                }
                else
                {
                    // Any first argument that is not an IList<View>, null included, is rejected.
                    throw new NotSupportedException();
                }
            }
            else
            {
                // A call with no arguments leaves the popup with nothing to edit, so it fails
                // here.
                throw new ArgumentNullException();
            }
            switch (Configs.CurrentTheme)
            {
                case 1:
                default:
                    return new EditFieldsPopup1(views);
            }
        }
    }
}
