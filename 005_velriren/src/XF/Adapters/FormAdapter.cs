/*
 * Hosts a form model's pages one at a time inside a scrolling vertical stack. CreateViews must run
 * first, because it builds the stack and ScrollView and adds them to the parent. SetPage then
 * swaps pages: the old page adapter is told it was removed, the stack is emptied and scrolled to
 * the top, and a factory-made adapter builds the new page's views, takes focus and is refreshed.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using VelriRen.UI.Model;
using VelriRen.UI;


namespace VelriRen.XF.Adapters
{
    public class FormAdapter : GroupAdapter, IFormAdapter
    {
        protected const string SCROLL_ID = "tlib_form_scr";
        protected FormModel model;
        protected AdapterFactory factory;
        protected ScrollView scroll;
        protected ResourceDictionary resDir;
        PageAdapter currentPage;

        public FormAdapter(FormModel fm, AdapterFactory af) : base(fm)
        {
            model = fm;
            factory = af;
        }

        public virtual void CreateViews(StackLayout parent, ResourceDictionary res) {
            resDir = res;
            layout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, LibStyles.Dims[12]),
                Margin = new Thickness(LibStyles.Dims[15], LibStyles.Dims[11])
            };

            scroll = new ScrollView()
            {
                AutomationId = SCROLL_ID,
                BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BackgroundColor"],
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = layout
            };

            parent.Children.Add(scroll);
        }

        public virtual void SetPage(ViewGroup page)
        {
            if (currentPage != null)
            {
                currentPage.OnRemoved();
            }
            layout.Children.Clear();
            // The scroll is reset without animation, and the returned task is not awaited.
            scroll.ScrollToAsync(0, 0, false);
            currentPage = factory.CreatePageAdapter(page);

            foreach (View v in currentPage.CreateViews(-1, resDir))
            {
                layout.Children.Add(v);
            }

            // Focus is set on the new page before the whole form is refreshed.
            currentPage.SetFocus();
            Refresh();
        }

        /// <summary>
        /// PageValid and OnKeyboardToggled have no body here and serve as virtual hooks for
        /// subclasses.
        /// </summary>
        public virtual void PageValid(bool valid) { }

        public override void OnRemoved()
        {
            if (currentPage != null)
            {
                currentPage.OnRemoved();
            }
            // layout is null if CreateViews never ran, hence the null-conditional.
            layout?.Children.Clear();
            currentPage = null;
        }

        public virtual void OnKeyboardToggled(bool shown)
        {
        }
    }
}
