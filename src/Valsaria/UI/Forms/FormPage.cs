/*
 * Finds form fields in a Xamarin.Forms view tree, validates them and turns their values into a
 * request dictionary. GetFields walks a view recursively through ContentView, ScrollView and
 * Layout<View> containers and filters each ITaggedField with SelectField; GetAllFields runs the
 * same walk with no filter. The resulting lists feed CheckFields, which runs CheckField on each
 * entry, and FieldsToDictionary. SelectField, CheckField and FieldsToDictionary all read values
 * through GetFieldValue, so overriding it changes selection, validation and serialisation
 * together.
 */
using System.Linq;
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Valsaria.Resources;

namespace Valsaria.UI.Forms
{
	/// <summary>
	/// Carries a field's string value before and after a change; the tagged date picker, fake entry
	/// and picker raise it.
	/// </summary>
	public class OnValueChangedEventArgs : EventArgs
	{
		public String OldValue { get; set; }
		public String NewValue { get; set; }
	}

	public abstract class FormPage : Valsaria.UI.Pages.BaseContentPage, IFormManager
	{
		protected FormPage()
		{
			this.IsLoading = false;
		}

		/// <summary>
		/// OnlyValorized treats a field as filled only if GetFieldValue returns non-whitespace
		/// text. Any criteria value outside the four cases throws ArgumentOutOfRangeException.
		/// </summary>
		virtual public Boolean SelectField(ITaggedField field, SelectionCriteria criteria)
		{
			switch (criteria)
			{
				case SelectionCriteria.All:
					return true;
				case SelectionCriteria.OnlyVisible:
					return field.IsVisible;
				case SelectionCriteria.OnlyValorized:
					return !String.IsNullOrWhiteSpace(this.GetFieldValue(field));
				case SelectionCriteria.OnlyRequired:
					return field.IsRequired;

			}
			throw new ArgumentOutOfRangeException(nameof(criteria));
		}
		
		/// <summary>
		/// Maps a null Value to an empty string, so callers can test and store it without null
		/// checks.
		/// </summary>
		virtual public String GetFieldValue(ITaggedField field)
		{
			if (field.Value == null)
			{
				return "";
			}
			return field.Value;
		}
		
		/// <summary>
		/// ITaggedField is checked before the container types, so a field that is itself a layout,
		/// such as TaggedDatePicker, is returned whole and its children are not searched. Only
		/// OnlyVisible prunes hidden containers; with any other criteria, hidden containers are
		/// still entered. A null view or an unrecognised one, such as a Label, yields an empty
		/// list.
		/// </summary>
		public List<ITaggedField> GetFields(View fieldView, SelectionCriteria criteria = SelectionCriteria.OnlyVisible)
		{
			List<ITaggedField> results = new List<ITaggedField>();
			if (fieldView is ITaggedField)
			{
				ITaggedField iTF = (ITaggedField)fieldView;
				if (this.SelectField(iTF, criteria))
				{
					results.Add(iTF);
				}
			}
			else if (fieldView is ContentView)
			{
				ContentView contentView = (ContentView)fieldView;
				if (criteria != SelectionCriteria.OnlyVisible || (criteria == SelectionCriteria.OnlyVisible && contentView.IsVisible))
				{
					var internalFields = this.GetFields(contentView.Content, criteria);
					results.AddRange(internalFields);
				}
			}
			else if (fieldView is ScrollView)
			{
				ScrollView scrollView = (ScrollView)fieldView;
				if (criteria != SelectionCriteria.OnlyVisible || (criteria == SelectionCriteria.OnlyVisible && scrollView.IsVisible))
				{
					var internalFields = this.GetFields(scrollView.Content, criteria);
					results.AddRange(internalFields);
				}
			}
			else if (fieldView is Layout<View>)
			{
				Layout<View> layout = (Layout<View>)fieldView;
				if (criteria != SelectionCriteria.OnlyVisible || (criteria == SelectionCriteria.OnlyVisible && layout.IsVisible))
				{
					var internalFields = this.GetFields(layout.Children, criteria);
					results.AddRange(internalFields);
				}
			}
			return results;
		}
		
		public List<ITaggedField> GetFields(IList<View> fieldViews, SelectionCriteria criteria = SelectionCriteria.OnlyVisible)
		{
			List<ITaggedField> fields = new List<ITaggedField>();
			foreach (var fieldView in fieldViews)
			{
				var internalFields = GetFields(fieldView, criteria);
				fields.AddRange(internalFields);
			}
			return fields;
		}

		public List<ITaggedField> GetAllFields(View fieldView)
		{
			return this.GetFields(fieldView, SelectionCriteria.All);
		}

		public List<ITaggedField> GetAllFields(IList<View> fieldViews)
		{
			return this.GetFields(fieldViews, SelectionCriteria.All);
		}
		
		/// <summary>
		/// Keeps only File and MultiFile fields, in their original order.
		/// </summary>
		public List<ITaggedField> EstraxtFileFields(IList<ITaggedField> allFields)
		{
			List<ITaggedField> fileFields = new List<ITaggedField>();
			foreach (var field in allFields)
			{
				if (field.Type == FieldType.File || field.Type == FieldType.MultiFile)
				{
					fileFields.Add(field);
				}
			}
			return fileFields;
		}

		/// <summary>
		/// File and MultiFile fields must be TaggedFilePicker instances, or the cast throws
		/// InvalidCastException. Required file fields are judged by IsValid; other required fields
		/// must have a non-blank GetFieldValue.
		/// </summary>
		virtual public CheckResult CheckField(ITaggedField field)
		{
			if (field.Type == FieldType.File || field.Type == FieldType.MultiFile)
			{
				if (field.IsRequired && !((TaggedFilePicker)field).IsValid())
				{
					return new CheckResult(false, Strings.Get("RequiredFieldsError"));
				}
				return new CheckResult(true);
			}
			else
			{
				if (field.IsRequired && String.IsNullOrWhiteSpace(this.GetFieldValue(field)))
				{
					return new CheckResult(false, Strings.Get("RequiredFieldsError"));
				}
				return new CheckResult(true);
			}
		}
		
		/// <summary>
		/// With interruptOnInvalidField set, the first failing field's own result is returned.
		/// Otherwise IsValid is the AND of all results, and Message is the first non-null message
		/// met. An invalid outcome with no message gets UnknownError, and an empty list yields a
		/// valid result.
		/// </summary>
		virtual public CheckResult CheckFields(IList<ITaggedField> fieldsToCheck, Boolean interruptOnInvalidField = true)
		{
			CheckResult retVal = new CheckResult(true);
			foreach (var fieldToCheck in fieldsToCheck)
			{
				CheckResult checkRes = this.CheckField(fieldToCheck);
				retVal.IsValid = checkRes.IsValid && retVal.IsValid;
				if (interruptOnInvalidField && !retVal.IsValid)
				{
					return checkRes;
				}
				else
				{
					if (retVal.Message == null)
					{
						retVal.Message = checkRes.Message;
					}
				}
			}
			if (!retVal.IsValid && retVal.Message == null)
			{
				retVal.Message = Strings.Get("UnknownError");
			}
			return retVal;
		}
		
		/// <summary>
		/// File fields are skipped, and a blank Tag throws NullReferenceException. An array field
		/// adds one entry per pair, keyed by Tag plus key: Tag "phone" with key "2" gives "phone2".
		/// Dictionary.Add throws ArgumentException on a repeated key.
		/// </summary>
		public Dictionary<String, String> FieldsToDictionary(IList<ITaggedField> fields)
		{
			var params_ = new Dictionary<String, String>();
			foreach (var field in fields)
			{
				if (field.Type != FieldType.File && field.Type != FieldType.MultiFile)
				{
					if (!String.IsNullOrWhiteSpace(field.Tag))
					{
						if (field is ITaggedFieldArray)
						{
							var tfa = (ITaggedFieldArray)field;
							var values = tfa.Values;
							foreach (var pair in values)
							{
								params_.Add($"{tfa.Tag}{pair.Key}", pair.Value);
							}
						}
						else
						{
							params_.Add(field.Tag, this.GetFieldValue(field));
						}
					}
					else
					{
						throw new NullReferenceException();
					}
				}
			}
			return params_;
		}

		/// <summary>
		/// Phone mode also accepts '*', '+' and '#', so "+39#1" passes and "12-3" fails. All
		/// returns true when there are no characters, so an empty string counts as numeric.
		/// </summary>
		public static Boolean IsNumeric(String value, Boolean IsPhoneNumber = false)
		{
			if (IsPhoneNumber)
			{
				return value.Cast<Char>().All(character =>
				{
					return
					(
						(character >= '0' && character <= '9') ||
						character == '*' ||
						character == '+' ||
						character == '#'
					);
				});
			}
			return value.Cast<Char>().All(character =>
            {
                return
                (
                    character >= '0' && character <= '9'
                );
            });
		}
	}
}
