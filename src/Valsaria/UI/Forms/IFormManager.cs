/*
 * A form manager over ITaggedField controls: it collects fields from one view or many views by
 * SelectionCriteria, checks one or several fields, and turns fields into a string dictionary.
 */
using System;
using System.Collections.Generic;
using Valsaria.Utils;
using Xamarin.Forms;

namespace Valsaria.UI.Forms
{
	public interface IFormManager
	{
		bool SelectField(ITaggedField field, SelectionCriteria criteria);

		string GetFieldValue(ITaggedField field);

		/// <summary>
		/// When no criterion is given, the OnlyVisible filter applies, and the same holds for the
		/// list overload.
		/// </summary>
		List<ITaggedField> GetFields(View fieldView, SelectionCriteria criteria = SelectionCriteria.OnlyVisible);

        List<ITaggedField> GetFields(IList<View> fieldViews, SelectionCriteria criteria = SelectionCriteria.OnlyVisible);

		/// <summary>
		/// EstraxtFileFields works on a list that has already been collected, not on a view.
		/// </summary>
		List<ITaggedField> EstraxtFileFields(IList<ITaggedField> allFields);

		CheckResult CheckField(ITaggedField field);

        CheckResult CheckFields(IList<ITaggedField> fieldsToCheck, Boolean interruptOnInvalidField = true);

		Dictionary<String, String> FieldsToDictionary(IList<ITaggedField> fields);
	}
}
