/*
 * Collects the form's input fields by walking a view tree, validates them, and turns their values
 * into a tag-keyed dictionary. The GetFields overloads recurse through ContentView, ScrollView and
 * Layout<View> containers and keep each ITaggedField accepted by SelectField. EstraxtFileFields
 * separates the file pickers, and CheckFields or CheckField then validate a field list.
 * FieldsToDictionary builds the payload from the non-file fields. SelectField, GetFieldValue,
 * CheckField and CheckFields are virtual, and the other methods call them, so overriding them in a
 * subclass changes filtering, validation and the dictionary values together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Valsaria.UI.Forms;
using Valsaria.UI.Pages;
using Valsaria.Resources;

namespace Prometheus.UI.Forms
{
    public class XFFormPage : LoadingPage, IFormManager
    {
        protected XFFormPage()
        {
            IsLoading = false;
        }

        /// <summary>
        /// OnlyValorized goes through GetFieldValue, so an override of that method also changes
        /// which fields count as filled; a whitespace-only value counts as empty.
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
                    return !string.IsNullOrWhiteSpace(GetFieldValue(field));
                case SelectionCriteria.OnlyRequired:
                    return field.IsRequired;
            }

            // Reached only for a SelectionCriteria value the switch does not list, such as an
            // integer cast to the enum.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Null becomes "" so callers can run string checks on the result, and non-array dictionary
        /// values are never null.
        /// </summary>
        public virtual string GetFieldValue(ITaggedField field)
        {
            if (field.Value == null)
                return "";

            return field.Value;
        }

        /// <summary>
        /// The ITaggedField test comes first, so a tagged field that is also a container is taken
        /// as one field and its children are not visited. Any other view type, or a null view,
        /// yields an empty list. The result is depth-first, in child order.
        /// </summary>
        public List<ITaggedField> GetFields(View fieldView, SelectionCriteria criteria = SelectionCriteria.OnlyVisible)
        {
            List<ITaggedField> result = new List<ITaggedField>();

            if (fieldView is ITaggedField)
            {
                var field = (ITaggedField)fieldView;

                if (SelectField(field, criteria))
                {
                    result.Add(field);
                }
            }
            else if (fieldView is ContentView)
            {
                var contentView = (ContentView)fieldView;

                // Container visibility matters only for OnlyVisible, where a hidden container
                // drops its whole subtree. For other criteria, hidden sections are still searched,
                // so OnlyRequired also returns required fields inside hidden containers.
                if ((criteria != SelectionCriteria.OnlyVisible) || (criteria == SelectionCriteria.OnlyVisible && contentView.IsVisible))
                {
                    IList<ITaggedField> fields = GetFields(contentView.Content, criteria);

                    result.AddRange(fields);
                }
            }
            else if (fieldView is ScrollView)
            {
                var extScrollView = (ScrollView)fieldView;

                if ((criteria != SelectionCriteria.OnlyVisible) || (criteria == SelectionCriteria.OnlyVisible && extScrollView.IsVisible))
                {
                    IList<ITaggedField> fields = GetFields(extScrollView.Content, criteria);

                    result.AddRange(fields);
                }
            }
            else if (fieldView is Layout<View>)
            {
                var extFieldView = (Layout<View>)fieldView;

                if ((criteria != SelectionCriteria.OnlyVisible) || (criteria == SelectionCriteria.OnlyVisible && extFieldView.IsVisible))
                {
                    List<ITaggedField> fields = GetFields(extFieldView.Children, criteria);

                    result.AddRange(fields);
                }
            }

            return result;
        }

        /// <summary>
        /// Concatenates each child's matches in list order.
        /// </summary>
        public List<ITaggedField> GetFields(IList<View> fieldViews, SelectionCriteria criteria = SelectionCriteria.OnlyVisible)
        {
            List<ITaggedField> result = new List<ITaggedField>();

            foreach (View view in fieldViews)
            {
                List<ITaggedField> fields = GetFields(view, criteria);

                result.AddRange(fields);
            }

            return result;
        }

        /// <summary>
        /// The All criteria also includes hidden fields and fields inside hidden containers.
        /// </summary>
        public List<ITaggedField> GetAllFields(View fieldView)
        {
            return GetFields(fieldView, SelectionCriteria.All);
        }

        public List<ITaggedField> GetAllFields(IList<View> fieldViews)
        {
            return GetFields(fieldViews, SelectionCriteria.All);
        }

        /// <summary>
        /// Keeps File and MultiFile fields in their original order; the same two types are skipped
        /// by FieldsToDictionary.
        /// </summary>
        public List<ITaggedField> EstraxtFileFields(IList<ITaggedField> allFields)
        {
            List<ITaggedField> result = new List<ITaggedField>();

            foreach (ITaggedField field in allFields)
            {
                if (field.Type == FieldType.File || field.Type == FieldType.MultiFile)
                {
                    result.Add(field);
                }
            }

            return result;
        }

        /// <summary>
        /// File and MultiFile fields must be TaggedFilePicker instances, because the cast here
        /// throws for any other type. A field that is not required always passes. Other field types
        /// fail only when they are required and their value is empty or whitespace.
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

            if (field.IsRequired && string.IsNullOrWhiteSpace(GetFieldValue(field)))
            {
                return new CheckResult(false, Strings.Get("RequiredFieldsError"));
            }

            return new CheckResult(true);
        }

        /// <summary>
        /// With interruptOnInvalidField, the first failing field's own result is returned and later
        /// fields are not checked. Without it, IsValid is the AND over all fields, and Message is
        /// the first non-null message seen. An empty list is valid.
        /// </summary>
        public virtual CheckResult CheckFields(IList<ITaggedField> fieldsToCheck, bool interruptOnInvalidField = true)
        {
            CheckResult result = new CheckResult(true);

            foreach (ITaggedField field in fieldsToCheck)
            {
                CheckResult partialResult = CheckField(field);

                result.IsValid = partialResult.IsValid && result.IsValid;

                if (interruptOnInvalidField && !result.IsValid)
                {
                    return partialResult;
                }
                else if (result.Message == null)
                {
                    result.Message = partialResult.Message;
                }
            }

            // Falls back to a generic message when the list is invalid but no field supplied a
            // text.
            if (!result.IsValid && result.Message == null)
            {
                result.Message = Strings.Get("UnknownError");
            }

            return result;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so two fields with the same tag, or an array
        /// key colliding with another tag, make this method throw.
        /// </summary>
        public Dictionary<string, string> FieldsToDictionary(IList<ITaggedField> fields)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (ITaggedField field in fields)
            {
                if (field.Type == FieldType.File || field.Type == FieldType.MultiFile)
                    continue;

                if (!string.IsNullOrWhiteSpace(field.Tag))
                {
                    // Array fields become one entry per pair, keyed by tag plus key; for example,
                    // tag "phone" with keys "1" and "2" gives "phone1" and "phone2". Their values
                    // are taken as they are, without GetFieldValue.
                    ITaggedFieldArray arrayField = field as ITaggedFieldArray;

                    if (arrayField != null)
                    {
                        foreach (var pair in arrayField.Values)
                        {
                            result.Add(string.Format("{0}{1}", arrayField.Tag, pair.Key), pair.Value);
                        }

                        continue;
                    }

                    result.Add(field.Tag, GetFieldValue(field));
                }
                else
                {
                    // A field with an empty or whitespace tag stops the whole conversion.
                    throw new NullReferenceException();
                }
            }

            return result;
        }

        public static bool IsNumeric(string value, bool IsPhoneNumber = false)
        {
            // Returns true if "value" contains only digits or (*, + , #) if it's a phone number.

            if (IsPhoneNumber)
                return value.Cast<char>().All(character => (character >= '0' && character <= '9') || character == '*' || character == '+' || character == '#');
            // An empty string returns true, because All holds on no characters. A null value
            // throws from Cast. In phone mode "+39#" passes, but "12-3" fails in both modes.
            return value.Cast<char>().All(character => character >= '0' && character <= '9');
        }
    }
}
