/*
 * Entry with two bindable properties, ReturnKeyType (default Done) and ClearBackGround (default
 * false), plus a Completed event that fires only when InvokeCompleted is called. The class stores
 * these values but never reads them itself.
 */
using System;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    public class EntryExt : Entry
    {
        public const string ReturnKeyPropertyName = "ReturnKeyType";

        public static readonly BindableProperty ReturnKeyTypeProperty =
            BindableProperty.Create(
                propertyName: ReturnKeyPropertyName,
                returnType: typeof(ReturnKeyTypes),
                declaringType: typeof(EntryExt),
                defaultValue: (ReturnKeyTypes)ReturnKeyTypes.Done);





        public const string ClearBackGroundPropertyName = "ClearBackGround";

        public static readonly BindableProperty ClearBackGroundProperty =
            BindableProperty.Create(
                propertyName: ClearBackGroundPropertyName,
                returnType: typeof(bool),
                declaringType: typeof(EntryExt),
                defaultValue: (bool)false);



        /// <summary>
        /// Hides Entry.Completed: handlers added through an EntryExt reference get this event, and
        /// Entry's own completion does not raise it.
        /// </summary>
        public event EventHandler Completed;

        public EntryExt() { }

        public ReturnKeyTypes ReturnKeyType
        {
            get => (ReturnKeyTypes)GetValue(ReturnKeyTypeProperty);
            set => SetValue(ReturnKeyTypeProperty, value);
        }

        public bool ClearBackGround
        {
            get => (bool)GetValue(ClearBackGroundProperty);
            set => SetValue(ClearBackGroundProperty, value);
        }

        public void InvokeCompleted()
        {
            // Passes null as the event arguments, so handlers must not dereference them.
            Completed?.Invoke(this, null);
        }
    }
}
