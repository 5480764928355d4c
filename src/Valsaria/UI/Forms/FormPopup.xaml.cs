/*
 * Base page for forms that collects ITaggedField controls from a view tree, validates them and
 * flattens them into key/value data. GetFields recurses through ContentView, ScrollView and Layout
 * children and filters each field with the overridable SelectField. The resulting list feeds
 * CheckFields, which calls CheckField per field, and also FieldsToDictionary and
 * EstraxtFileFields, which split plain values from file pickers. GetFieldValue is the shared value
 * accessor, so overriding it changes both validation and dictionary output.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Valsaria.UI.Forms
{
    public abstract class FormPopup : ContentPage, IFormManager
    {
        /// <summary>
        /// Decides whether a field passes the filter. OnlyValorized treats whitespace-only values
        /// as empty, and any criteria value not listed throws NotImplementedException.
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
                    return !string.IsNullOrWhiteSpace(field.Value);

                case SelectionCriteria.OnlyRequired:
                    return field.IsRequired;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Turns a null Value into an empty string. CheckField and FieldsToDictionary both read
        /// values through here.
        /// </summary>
        public virtual string GetFieldValue(ITaggedField field)
        {
            if (field.Value == null)
                return "";

            return field.Value;
        }

        /// <summary>
        /// Walks the tree depth-first in child order. A null or unrecognized view yields an empty
        /// list. Under OnlyVisible a hidden container is pruned along with its whole subtree. Under
        /// any other criteria every container is entered regardless of visibility, and only the
        /// fields themselves are filtered.
        /// </summary>
        public List<ITaggedField> GetFields(View? fieldView, SelectionCriteria criteria = SelectionCriteria.OnlyVisible)
        {
            List<ITaggedField> checkFields = new List<ITaggedField>();

            // Fields are tested first, so a field that is itself a layout, such as TaggedEntry, is
            // taken whole and its children are not walked.
            if (fieldView is ITaggedField)
            {
                ITaggedField checkField = (ITaggedField)fieldView;
                if (SelectField(checkField, criteria))
                    checkFields.Add(checkField);
            }
            else if (fieldView is ContentView)
            {
                ContentView cView = (ContentView)fieldView;
                if (criteria != SelectionCriteria.OnlyVisible
                    || (criteria == SelectionCriteria.OnlyVisible && cView.IsVisible))
                {
                    List<ITaggedField> fileds = GetFields(cView.Content, criteria);
                    checkFields.AddRange(fileds);
                }
            }
            else if (fieldView is ScrollView)
            {
                ScrollView cView = (ScrollView)fieldView;
                if (criteria != SelectionCriteria.OnlyVisible
                    || (criteria == SelectionCriteria.OnlyVisible && cView.IsVisible))
                {
                    List<ITaggedField> fileds = GetFields(cView.Content, criteria);
                    checkFields.AddRange(fileds);
                }
            }
            else if (fieldView is Layout<View>)
            {
                Layout<View> cView = (Layout<View>)fieldView;
                if (criteria != SelectionCriteria.OnlyVisible
                    || (criteria == SelectionCriteria.OnlyVisible && cView.IsVisible))
                {
                    List<ITaggedField> fileds = GetFields(cView.Children, criteria);
                    checkFields.AddRange(fileds);
                }
            }

            return checkFields;
        }

        /// <summary>
        /// Runs the single-view overload on each entry and joins the results in list order.
        /// </summary>
        public List<ITaggedField> GetFields(IList<View> fieldViews, SelectionCriteria criteria = SelectionCriteria.OnlyVisible)
        {
            List<ITaggedField> fields = new List<ITaggedField>();

            foreach (var fieldView in fieldViews)
            {
                List<ITaggedField> cfield = GetFields(fieldView, criteria);
                fields.AddRange(cfield);
            }

            return fields;
        }
        
        /// <summary>
        /// Keeps only File and MultiFile fields whose picker reports IsValid. Each such field is
        /// cast to TaggedFilePicker, so fields of those types must be that class.
        /// </summary>
        public List<ITaggedField> EstraxtFileFields(IList<ITaggedField> allFields)
        {
            List<ITaggedField> fileFields = new List<ITaggedField>();
            
            foreach (ITaggedField field in allFields)
            {
                if (field.Type == FieldType.File || field.Type == FieldType.MultiFile)
                {
                    TaggedFilePicker tfp = (TaggedFilePicker)field;
                    if (tfp.IsValid())
                        fileFields.Add(field);
                }
            }

            return fileFields;
        }
        
        /// <summary>
        /// File and MultiFile fields are judged by the picker's IsValid, so a picker that is not
        /// required always passes. Other fields fail only when they are required and their value is
        /// empty or whitespace.
        /// </summary>
        public virtual CheckResult CheckField(ITaggedField field)
        {
            if (field.Type == FieldType.File || field.Type == FieldType.MultiFile)
            {
                TaggedFilePicker tfp = (TaggedFilePicker)field;
                if (field.IsRequired && !tfp.IsValid())
                    return new CheckResult(false, Valsaria.Resources.Strings.Get("RequiredFieldsError", null));

                return new CheckResult(true);
            }

            if (field.IsRequired && string.IsNullOrWhiteSpace(GetFieldValue(field)))
            {
                return new CheckResult(false, Valsaria.Resources.Strings.Get("RequiredFieldsError", null));
            }

            return new CheckResult(true);
        }

        /// <summary>
        /// With interruptOnInvalidField, the first failing field's own result is returned.
        /// Otherwise every field is checked, IsValid is the AND of all results, and Message is the
        /// first non-null message seen, even one from a valid field. For example, results (valid,
        /// none), (invalid, X), (invalid, Y) give invalid with message X.
        /// </summary>
        public virtual CheckResult CheckFields(IList<ITaggedField> fieldsToCheck, bool interruptOnInvalidField = true)
        {
            CheckResult globalCheckResult = new CheckResult(true);

            foreach (ITaggedField field in fieldsToCheck)
            {
                CheckResult checkResult = CheckField(field);

                globalCheckResult.IsValid = checkResult.IsValid && globalCheckResult.IsValid;

                if (interruptOnInvalidField && !globalCheckResult.IsValid)
                    return checkResult;

                if (globalCheckResult.Message == null)
                    globalCheckResult.Message = checkResult.Message;

            }

            // A failed run in which no field supplied a message falls back to the generic
            // UnknownError text.
            if (globalCheckResult.IsValid == false && globalCheckResult.Message == null)
                globalCheckResult.Message = Valsaria.Resources.Strings.Get("UnknownError", null);

            return globalCheckResult;
        }

        /// <summary>
        /// Maps Tag to value for every non-file field and skips file fields. A field without a
        /// non-blank Tag throws NullReferenceException, and two fields sharing a Tag make
        /// Dictionary.Add throw.
        /// </summary>
        public Dictionary<string, string> FieldsToDictionary(IList<ITaggedField> fields)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            foreach (ITaggedField field in fields)
            {
                if (field.Type != FieldType.File && field.Type != FieldType.MultiFile)
                {
                    if (!string.IsNullOrWhiteSpace(field.Tag))
                        dictionary.Add(field.Tag, GetFieldValue(field));
                    else
                        throw new NullReferenceException();
                }
            }

            return dictionary;
        }

        public int Priority { get; set; } = 0;
    }
}
