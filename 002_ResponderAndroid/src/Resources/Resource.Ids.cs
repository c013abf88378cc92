namespace Responder.Droid
{
    /// <summary>
    /// The resource ids the code uses that the other Resource partials lack (res/drawable, res/layout, res/mipmap).
    /// </summary>
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int ic_notif_main = 2131230720;
            public const int view_date = 2131230721;
            public const int view_time = 2131230722;
            public const int view_picker = 2131230723;
        }

        public partial class Layout
        {
            public const int Tabbar = 2131492864;
            public const int Toolbar = 2131492865;
        }

        public partial class Mipmap
        {
            public const int icon = 2131623936;
        }
    }
}
