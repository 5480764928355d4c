/*
 * Maps a ReturnKeyTypes value to the Android ImeAction with a matching name. It scans ImeAction's
 * public fields by reflection. For each field it compares value.ToString() against the field's
 * Description attribute if it has one, or against the field name otherwise. The first match wins,
 * and no match throws NotSupportedException naming the value.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Android.Views.InputMethods;
using Valsaria.UI.Widgets;

namespace Valsaria.Droid.Renderers
{
    public static class EnumExtensions
    {
        public static ImeAction GetValueFromDescription(this ReturnKeyTypes value)
        {
            var type = typeof(ImeAction);
            if (!type.IsEnum)
            {
                throw new InvalidOperationException();
            }
            // For example, a ReturnKeyTypes member named Done has no Description to compare, so
            // its name matches the ImeAction field Done and that value is returned.
            foreach (var field in type.GetFields())
            {
                if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    if (attribute.Description == value.ToString())
                        return (ImeAction)field.GetValue(null);
                }
                else
                {
                    if (field.Name == value.ToString())
                        return (ImeAction)field.GetValue(null);
                }
            }
            throw new NotSupportedException(string.Format("Not supported on Android: {0}", value));
        }
    }
}
