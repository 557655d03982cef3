// Stands in for Android.Resource (android.R): the framework resource ids the app uses.
namespace Android
{
    /// <summary>
    /// Holds a handful of android.R ids only; Attribute and Style are empty here, unlike android.R.
    /// </summary>
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Text1 = 0x01020014;
            public const int Text2 = 0x01020015;
            public const int Home = 0x0102002c;
            public const int Content = 0x01020002;
            public const int List = 0x0102000a;
        }

        public sealed class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleListItem2 = 0x01090004;
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
        }

        public sealed class Color
        {
            public const int Black = 0x0106000c;
            public const int White = 0x0106000b;
            public const int Transparent = 0x01060000;
        }

        public sealed class Drawable
        {
            public const int IcDialogAlert = 0x01080027;
            public const int IcDialogInfo = 0x01080029;
        }

        public sealed class Attribute
        {
        }

        public sealed class Style
        {
        }
    }
}
