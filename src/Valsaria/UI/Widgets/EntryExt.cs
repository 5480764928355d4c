using System;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    /// <summary>
    /// Names the keyboard return-key style; Done is the default for EntryExt.
    /// </summary>
    public enum ReturnKeyTypes
    {
        Default,
        Go,
        Google,
        Join,
        Headline,
        Next,
        Route,
        Search,
        Send,
        Yahoo,
        Done,
        EMERGENCY_CALL
    }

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
        /// Raised only through InvokeCompleted, with null event args; hides Entry.Completed.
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

        /// <summary>
        /// Lets a platform renderer raise Completed when the configured return key is pressed.
        /// </summary>
        public void InvokeCompleted()
        {
            Completed?.Invoke(this, null);
        }
    }
}
