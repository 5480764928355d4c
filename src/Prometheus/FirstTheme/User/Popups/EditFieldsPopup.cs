/*
 * Form popup for editing account fields, with Save and Cancel buttons around the given views. It
 * extends the base validation: a "telefono" field must be numeric, and the values of
 * "nuova_password" and "controllo_password" are recorded by CheckField so that CheckFields can
 * reject the form when they differ. GetFieldValue turns the "sesso" choice into a one-letter code.
 */
using System.Collections.Generic;
using Prometheus.FirstTheme.Popups;
using Prometheus.FirstTheme.Resources;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.Utils;

namespace Prometheus.FirstTheme.User.Popups
{
    public class EditFieldsPopup : AgreeDeclinePopup
    {
        private string _firstPassword;
        private string _secondPassword;

        public EditFieldsPopup(IList<Xamarin.Forms.View> fieldsToEdit) : base()
        {
            InnerContent = fieldsToEdit;
            AgreeButtonText = Valsaria.Resources.Strings.Get("Save");
            DeclineButtonText = Valsaria.Resources.Strings.Get("Cancel");
        }

        public override CheckResult CheckField(ITaggedField field)
        {
            var checkResult = base.CheckField(field);
            // Extra checks run only on fields that already passed the base check.
            if (checkResult.IsValid)
            {
                var tag = field.Tag;
                var value = field.Value;

                switch (tag)
                {
                    case "telefono":
                        {
                            if (!FormHelper.IsNumeric(value))
                            {
                                return new CheckResult(false, Strings.Get("InvalidPhoneNumberError"));
                            }

                            break;
                        }
                    // Password values are stored only after the base check passes and persist
                    // between calls, so CheckFields compares whatever was last recorded.
                    case "nuova_password":
                        {
                            _firstPassword = value;
                            break;
                        }
                    case "controllo_password":
                        {
                            _secondPassword = value;
                            break;
                        }
                }
            }
            return checkResult;
        }

        public override CheckResult CheckFields(IList<ITaggedField> fieldsToCheck, bool interruptOnInvalidField = true)
        {
            var result = base.CheckFields(fieldsToCheck, interruptOnInvalidField);

            // When neither password field was recorded, both values are null and equal, so the
            // form passes; the mismatch error is returned only when the base result is valid.
            if (result.IsValid && _firstPassword != _secondPassword)
            {
                return new CheckResult(false, Strings.Get("PasswordMismatchError"));
            }

            return result;
        }

        public override string GetFieldValue(ITaggedField field)
        {
            var result = base.GetFieldValue(field);

            if (result != "")
            {
                var tag = field.Tag;

                if (tag == "sesso")
                {
                    // "Uomo" becomes M and any other non-empty value becomes F; an empty value is
                    // returned unchanged.
                    return result == "Uomo" ? "M" : "F";
                }
            }

            return result;
        }

    }
}
