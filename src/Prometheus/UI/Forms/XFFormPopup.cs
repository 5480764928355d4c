/*
 * Collects, validates and serialises the tagged input fields placed inside a popup page. GetFields
 * walks a view tree depth first through content views, scroll views and layouts, and keeps each
 * ITaggedField that SelectField accepts for the given criteria. The resulting list can go to
 * CheckFields for validation, to EstraxtFileFields to keep only file pickers, or to
 * FieldsToDictionary to become tag/value pairs. SelectField, GetFieldValue, CheckField and
 * CheckFields are virtual, so a subclass can change selection, value reading or validation for all
 * of these paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Valsaria.Resources;
using Valsaria.UI.Forms;

namespace Prometheus.UI.Forms
{
    public class XFFormPopup : PopupPage, IFormManager
    {
        /// <summary>
        /// Returns whether a field belongs in the result for the given criteria. OnlyValorized
        /// counts a field only when its value has non-whitespace text. Any enum value not handled
        /// by the switch throws NotImplementedException.
        /// </summary>
        public virtual bool SelectField(ITaggedField field, SelectionCriteria criteria)
        {
            switch (criteria)
            {
                case SelectionCriteria.All:
                    return true;
                case SelectionCriteria.OnlyVisible:
                    return field.IsVisible;
                case SelectionCriteria.OnlyValorized:
                    return !String.IsNullOrWhiteSpace(GetFieldValue(field));
                case SelectionCriteria.OnlyRequired:
                    return field.IsRequired;
            }

            throw new NotImplementedException();
        }
        
        /// <summary>
        /// Turns a null value into an empty string, so callers can test or store the value without
        /// null checks.
        /// </summary>
        public virtual string GetFieldValue(ITaggedField field)
        {
            if (field.Value == null) return "";
            
            return field.Value;
        }

        public List<ITaggedField> GetFields(View fieldView, SelectionCriteria criteria = SelectionCriteria.OnlyVisible)
        {
            List<ITaggedField> list = new List<ITaggedField>();

            // The field test comes first, so a field that is itself a layout, such as
            // XFTaggedEntry, is taken as one leaf and its inner children are never searched.
            if (fieldView is ITaggedField field)
            {
                if (SelectField(field, criteria))
                    list.Add(field);
            }
            else if (fieldView is ContentView contentView)
            {
                // The container's own visibility is checked only for OnlyVisible. Under the other
                // criteria, hidden containers are still searched, so a required field inside a
                // hidden section is still returned.
                if (criteria != SelectionCriteria.OnlyVisible || (criteria == SelectionCriteria.OnlyVisible && contentView.IsVisible))
                {
                    List<ITaggedField> partialList = GetFields(contentView.Content, criteria);
                    list.AddRange(partialList);
                }
            }
            else if (fieldView is ScrollView scrollView)
            {
                if (criteria != SelectionCriteria.OnlyVisible || (criteria == SelectionCriteria.OnlyVisible && scrollView.IsVisible))
                {
                    List<ITaggedField> partialList = GetFields(scrollView.Content, criteria);
                    list.AddRange(partialList);
                }
            }
            else if (fieldView is Layout<View> layout)
            {
                if (criteria != SelectionCriteria.OnlyVisible || (criteria == SelectionCriteria.OnlyVisible && layout.IsVisible))
                {
                    List<ITaggedField> partialList = GetFields(layout.Children, criteria);
                    list.AddRange(partialList);
                }
            }

            return list;
        }

        public List<ITaggedField> GetFields(IList<View> fieldViews, SelectionCriteria criteria = SelectionCriteria.OnlyVisible)
        {
            List<ITaggedField> list = new List<ITaggedField>();

            foreach (View fieldView in fieldViews)
            {
                List<ITaggedField> partialList = GetFields(fieldView, criteria);
                list.AddRange(partialList);
            }

            return list;
        }

        public List<ITaggedField> GetAllFields(View fieldView)
        {
            return GetFields(fieldView, SelectionCriteria.All);
        }

        public List<ITaggedField> GetAllFields(IList<View> fieldViews)
        {
            return GetFields(fieldViews, SelectionCriteria.All);
        }
        
        /// <summary>
        /// Keeps File and MultiFile fields in their original order. These are the same fields that
        /// FieldsToDictionary skips.
        /// </summary>
        public List<ITaggedField> EstraxtFileFields(IList<ITaggedField> allFields)
        {
            List<ITaggedField> fileTaggedFields = new List<ITaggedField>();
            foreach (ITaggedField field in allFields)
            {
                if (field.Type == FieldType.File || field.Type == FieldType.MultiFile)
                {
                    fileTaggedFields.Add(field);
                }
            }
            return fileTaggedFields;
        }

        /// <summary>
        /// File fields are judged by the picker's own IsValid rather than by their text. A required
        /// File or MultiFile field must therefore be a TaggedFilePicker, or the cast throws.
        /// Optional file fields always pass.
        /// </summary>
        public virtual CheckResult CheckField(ITaggedField field)
        {
            if (field.Type == FieldType.File || field.Type == FieldType.MultiFile)
            {
                if (field.IsRequired && !((TaggedFilePicker)field).IsValid())
                {
                    return new CheckResult(false, Strings.Get("RequiredFieldsError"));
                }

                return new CheckResult(true);
            }
   
            if (field.IsRequired && String.IsNullOrWhiteSpace(GetFieldValue(field)))
            {
                return new CheckResult(false, Strings.Get("RequiredFieldsError"));
            }

            return new CheckResult(true);
        }

        /// <summary>
        /// With interruptOnInvalidField, the first failing field's own result is returned as it is.
        /// Otherwise every field is checked, validity is the AND of all results, and the message is
        /// the first non-null one met. For example, [valid, empty required, empty required] gives
        /// IsValid false with the second field's message. An empty list gives a valid result.
        /// </summary>
        public virtual CheckResult CheckFields(IList<ITaggedField> fieldsToCheck, bool interruptOnInvalidField = true)
        {
            CheckResult result = new CheckResult(true);

            foreach (ITaggedField field in fieldsToCheck)
            {
                CheckResult fieldResult = CheckField(field);

                result.IsValid = fieldResult.IsValid && result.IsValid;

                if (interruptOnInvalidField && !result.IsValid)
                {
                    return fieldResult;
                }

                if (result.Message == null)
                    result.Message = fieldResult.Message;
            }

            if (!result.IsValid && result.Message == null)
                result.Message = Strings.Get("UnknownError");

            return result;
        }

        /// <summary>
        /// Array fields add one entry per value, keyed by tag plus key, so tag "phone" with keys
        /// "1" and "2" yields "phone1" and "phone2". Dictionary.Add throws ArgumentException when
        /// two fields produce the same key.
        /// </summary>
        public Dictionary<string, string> FieldsToDictionary(IList<ITaggedField> fields)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            foreach (ITaggedField field in fields)
            {
                if (field.Type == FieldType.File || field.Type == FieldType.MultiFile)
                    continue;
                
                if (!String.IsNullOrWhiteSpace(field.Tag))
                {
                    if (field is ITaggedFieldArray multiField)
                    {
                        Dictionary<string, string> dictionaryValues = multiField.Values;
                        foreach (var pair in dictionaryValues)
                        {
                            dictionary.Add($"{multiField.Tag}{pair.Key}", pair.Value);
                        }
                    }
                    else 
                    {
                        dictionary.Add(field.Tag, GetFieldValue(field));
                    }
                }
                else
                {
                    // A non-file field with a blank tag cannot be keyed and stops the whole
                    // conversion. File fields are skipped before this check, so their tag may be
                    // blank.
                    throw new NullReferenceException();
                }
            }

            return dictionary;
        }
        
        /// <summary>
        /// Returns true when every character is an ASCII digit (codes 48 to 57). With
        /// IsPhoneNumber, '*' (42), '+' (43) and '#' (35) are also accepted. An empty string gives
        /// true because All holds over no elements, and a null value throws.
        /// </summary>
        public static bool IsNumeric(string value, bool IsPhoneNumber = false)
        {
            if (IsPhoneNumber) {
                return value.Cast<char>().All(character => character >= 48 && character <= 57 || character == 42 || character == 43 || character == 35);
            } else {
                return value.Cast<char>().All(character => character >= 48 && character <= 57);
            }
        }
    }
}
