/*
 * Binds a DataItem to a multi-line DralavanEditor with a fixed height of 120. Text typed by the
 * user is passed to SetValue. When the model rejects it, the text is kept in invalidValue, so
 * Refresh redisplays what was typed rather than the last accepted value. listenerEnabled is turned
 * off while Refresh writes the text, so TextChanged does not feed that text back. Focus events
 * toggle the item's Active state, and Refresh picks the border colour from validity and focus.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using VelriRen.UI;
using VelriRen.UI.Model;
using VelriRen.XF.Views;

namespace VelriRen.XF.Adapters
{
    public class EditorAdapter : InputAdapter
    {
        DralavanEditor editor;

        /// <summary>
        /// Works through the base dataItem; no typed copy of the item is kept.
        /// </summary>
        public EditorAdapter(DataItem m) : base(m)
        {
        }

        protected override IList<View> CreateImpl(int layoutSpace, ResourceDictionary res)
        {
            IList<View> result = new List<View>();

            View eh = CreateLabel(res);
            if (eh != null)
            {
                result.Add(eh);
            }

            editor = new DralavanEditor()
            {
                Style = (Style)res["EditorStyle"],
                Placeholder = LibStrings.common_form_placeholder,
                IsEnabled = dataItem.HasState(UIFlags.Enabled)
            };

            editor.TextChanged += Editor_TextChanged;
            editor.Focused += Editor_Focused;
            editor.Unfocused += Editor_Unfocused;
            editor.HeightRequest = 120;
            result.Add(editor);

            return result;
        }

        protected override void RemoveImpl()
        {
            editor = null;
        }

        public override bool SetFocus()
        {
            if (editor != null)
            {
                // Same rule as the checkbox: only items without metadata, or required ones, take
                // focus.
                if (dataItem.MetaData == null || dataItem.MetaData.IsRequired())
                {
                    editor.Focus();
                    dataItem.SetState(UIFlags.Active);
                    return true;
                }
            }
            return false;
        }

        public override void Refresh(UIFlags flag = UIFlags.None)
        {
            if (editor != null)
            {
                if ((flag & UIFlags.Enabled) != 0)
                {
                    editor.IsEnabled = dataItem.HasState(UIFlags.Enabled);
                }

                if ((flag & UIFlags.Changed) != 0)
                {
                    listenerEnabled = false;
                    // Text precedence is rejected user text first, then the model value as a
                    // string, then an empty string.
                    if (invalidValue != null)
                    {
                        editor.Text = invalidValue;
                    }
                    else if (dataItem.Value != null)
                    {
                        editor.Text = dataItem.Value.ToString();
                    }
                    else
                    {
                        editor.Text = "";
                    }
                    listenerEnabled = true;
                }

                // With metadata and any value, accepted or rejected, the border shows validity in
                // green or red. Otherwise it shows the focus colour while Active, else the normal
                // border. For example, an empty field that has metadata and is focused gets the
                // focus colour.
                if (dataItem.MetaData != null && (invalidValue != null || dataItem.Value != null))
                {
                    if (dataItem.HasState(UIFlags.Valid))
                    {
                        editor.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["ColorStatusGreenFront"];
                    }
                    else
                    {
                        editor.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["ColorStatusRedFront"];
                    }
                }
                else if (dataItem.HasState(UIFlags.Active))
                {
                    editor.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["InputFocusColor"];
                }
                else
                {
                    editor.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["InputBorderColor"];
                }

                base.Refresh(flag);
            }
        }

        protected void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (listenerEnabled)
            {
                // A successful SetValue clears any pending rejected text.
                if (dataItem.SetValue(e.NewTextValue))
                {
                    invalidValue = null;
                }
                else
                {
                    invalidValue = e.NewTextValue;
                }
            }
        }

        /// <summary>
        /// Focus tracking drives the Active state that Refresh uses to choose the border colour.
        /// </summary>
        protected void Editor_Focused(object sender, FocusEventArgs e)
        {
            dataItem.SetState(UIFlags.Active);
        }

        protected void Editor_Unfocused(object sender, FocusEventArgs e)
        {
            dataItem.RemoveState(UIFlags.Active);
        }

    }
}
