/*
 * Button that holds an arbitrary object through a bindable property, so a click handler can read
 * the item bound to it. The property binds two-way by default and starts as null.
 */
using System;
using Xamarin.Forms;

namespace Valsaria.UI.Widgets
{
    /// <summary>
    /// Estensione di Button contenente un oggetto generico
    /// </summary>
    public class ObjectButton : Button
    {
        public object Object
        {
            get { return GetValue(ObjectProperty); }
            set { SetValue(ObjectProperty, value); }
        }

        /// <summary>
        /// The change callback writes the new value back through the Object setter.
        /// </summary>
        public static BindableProperty ObjectProperty = BindableProperty.Create("ObjectProperty", typeof(object), typeof(ObjectButton), null, BindingMode.TwoWay, null,
            (bindable, oldValue, newValue) => HandleCurrentDataSourceChanged(bindable, oldValue, newValue));

        private static void HandleCurrentDataSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ObjectButton component = (ObjectButton)bindable;
            object val = newValue;
            component.Object = val;
        }

        public ObjectButton()
        {
        }
    }
}
