// The ids of the head's resources (Resources/), as the Android build generates them.
namespace Prometheus.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int notification = 0x7f020000;
            public const int pinx = 0x7f020001;
        }

        public partial class Id
        {
            public const int sliding_tabs = 0x7f040000;
            public const int toolbar = 0x7f040001;
        }

        public partial class Layout
        {
            public const int Tabbar = 0x7f030000;
            public const int Toolbar = 0x7f030001;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f050000;
            public const int MyTheme_Splash = 0x7f050001;
        }
    }
}
