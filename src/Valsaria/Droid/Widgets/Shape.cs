using Android.Content;
using Valsaria.UI.Extentions;

namespace Valsaria.Droid.Widgets
{
    /// <summary>
    /// Native view of a ShapeView. It draws nothing of its own; the density is the screen's, for
    /// example 2.0 on an xhdpi screen.
    /// </summary>
    public class Shape : Android.Views.View
    {
        public Shape(float density, Context context) : base(context)
        {
        }

        public ShapeView ShapeView { get; set; }
    }
}
