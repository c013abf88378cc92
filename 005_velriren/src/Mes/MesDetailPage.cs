/*
 * Builds a detail page that shows the fields of one user message in a vertical stack of labels,
 * below a fixed heading. The labels are created empty in the constructor. OnViewData fills them
 * when the view model supplies a message, so the page shows nothing until that call.
 */
using System;

using Xamarin.Forms;

using VelriRen.App;
using VelriRen.XF;

namespace VelriRen.Mes
{
    public class MesDetailPage : TopBarPage, IDataView<UserMessage>
    {
        private Label module;

        private Label time;

        private Label subject;

        private Label content;

        private Label code;

        private Label priority;
        
        private Label category;


        public MesDetailPage(DralavanViewModel vm)
            : base(vm)
        {
            // Static heading; unlike the other labels, it is never changed by OnViewData.
            Label titleLabel = new Label()
            {
                Text = LibStrings.mesbox_details_title,
                Style = (Style)Application.Current.Resources["Heading3Style"],
                Margin = new Thickness(0, 0, 0, LibStyles.Dims[11])
            };
            module = new Label()
            {
                Style = (Style)Application.Current.Resources["SmallTextStyle"]
            };
            time = new Label()
            {
                Style = (Style)Application.Current.Resources["SmallTextStyle"]
            };
            subject = new Label()
            {
                Style = (Style)Application.Current.Resources["Heading4Style"]
            };
            content = new Label()
            {
                Style = (Style)Application.Current.Resources["SmallTextStyle"]
            };
            code = new Label()
            {
                Style = (Style)Application.Current.Resources["SmallTextStyle"]
            };
            priority = new Label()
            {
                Style = (Style)Application.Current.Resources["SmallTextStyle"]
            };
            category = new Label()
            {
                Style = (Style)Application.Current.Resources["SmallTextStyle"]
            };

            // The labels are stacked in the order added below: heading, module, time, subject,
            // content, code, priority and category.
            StackLayout layout = new StackLayout()
            {
                Margin = new Thickness(LibStyles.Dims[15], LibStyles.Dims[11])
            };
            layout.Children.Add(titleLabel);
            layout.Children.Add(module);
            layout.Children.Add(time);
            layout.Children.Add(subject);
            layout.Children.Add(content);
            layout.Children.Add(code);
            layout.Children.Add(priority);
            layout.Children.Add(category);

            AddChildView(layout);
        }
        
        /// <summary>
        /// Null Event and Content become empty text. Module, code, priority and category are
        /// inserted into localized format strings, so each keeps its caption.
        /// </summary>
        public void OnViewData(UserMessage data)
        {
            module.Text = String.Format(LibStrings.mesbox_details_module, data.Module);
            time.Text = data.TimeString;
            subject.Text = data.Event == null ? "" : data.Event;
            content.Text = data.Content == null ? "" : data.Content;
            code.Text = String.Format(LibStrings.mesbox_details_code, data.Code);
            priority.Text = String.Format(LibStrings.mesbox_details_priority, data.Priority);
            category.Text = String.Format(LibStrings.mesbox_details_category, data.Category);
        }

        /// <summary>
        /// Status updates have no effect on this page.
        /// </summary>
        public void OnViewStatus(int status, bool active)
        {
        }
    }
}
