/*
 * Builds a vertical stack of Xamarin.Forms views for one FHIR observation and copies the user's
 * edits back into it. The flags passed to the constructor decide which parts are shown: editable
 * or read-only component values, a read-only timestamp, and a note editor. SetObservation must run
 * before GetObservation, because it creates the entry controls and stores the observation that
 * GetObservation later changes and returns. The entries array lines up one-to-one with the
 * observation's components, so both methods walk the components in the same order.
 */
using System;
using System.Collections.Generic;
using PeldeVan.Fhir.Data;
using Xamarin.Forms;

using VelriRen.XF;
using VelriRen.XF.Views;
using VelriRen;


namespace ZaldaTia.Measure
{
    public class ObservationLayout : StackLayout
    {
        /// <summary>
        /// Flag values are distinct powers of two so they can be combined with |; Manual is 1 | 4 |
        /// 16 = 21, which turns on component entry fields and the note editor.
        /// </summary>
        public enum Content
        {
            ComponentInput = 1,
            ComponentOutput = 2,
            DateTimeInput = 4,
            DateTimeOutput = 8,
            NotesInput = 16,
            Manual = ComponentInput | DateTimeInput | NotesInput,
            NotesOutput = 32
        }

        protected Content content;

        /// <summary>
        /// Index i belongs to component i of the current observation, and the slot is null when
        /// that component has no numeric quantity to edit.
        /// </summary>
        protected Entry[] entries;
        protected Button comButton;
        protected DralavanEditor comment;

        private FhirObservation observation;

        public ObservationLayout(Content cont)
        {
            content = cont;
        }

        public void SetObservation(FhirObservation obs)
        {
            // The layout is rebuilt from scratch, so calling this again replaces every view and
            // the entries array rather than adding to them.
            Children.Clear();
            // The array is sized to the full component count even when no component section is
            // drawn, so indexes stay aligned with observation.component.
            entries = new Entry[obs.component.Count];

            if ((content & Content.ComponentInput) != 0 || (content & Content.ComponentOutput) != 0)
            {
                int idx = 0;
                foreach(FhirObsComponent comp in obs.component)
                {
                    Label l = new Label
                    {
                        Style = (Style)Application.Current.Resources["BodyTextStyle"],
                        Text = Loinc.GetComponentLabel(comp)
                    };
                    Children.Add(l);

                    // With both component flags set, input wins: this branch is taken and the
                    // read-only value label is not drawn.
                    if((content & Content.ComponentInput) != 0)
                    {
                        // Only quantity components get an entry, with its unit label beside it in
                        // a horizontal row; string-valued and other components get only their
                        // caption and a null entry slot.
                        if(comp.valueQuantity != null)
                        {
                            Entry e = new DralavanEntry
                            {
                                Style = (Style)Application.Current.Resources["InputStyle"],
                                WidthRequest = 200,
                                Keyboard = Keyboard.Numeric,
                                VerticalOptions = LayoutOptions.Center
                            };
                            e.Text = comp.GetValueString();
                            entries[idx] = e;

                            Label u = new Label
                            {
                                Style = (Style)Application.Current.Resources["BodyTextStyle"],
                                Text = comp.valueQuantity.unit,
                                VerticalOptions = LayoutOptions.Center
                            };

                            StackLayout sl = new StackLayout()
                            {
                                Orientation = StackOrientation.Horizontal,
                                Margin = new Thickness(0, 0, 0, LibStyles.Dims[12]),
                            };
                            sl.Children.Add(e);
                            sl.Children.Add(u);
                            Children.Add(sl);
                        } else if (comp.valueString != null)
                        {
                            entries[idx] = null;
                        } else
                        {
                            entries[idx] = null;
                        }

                    } else
                    {
                        Label v = new Label
                        {
                            Style = (Style)Application.Current.Resources["BodyTextStyle"],
                            TextColor = (Color)Application.Current.Resources["SecTextColor"],
                            Text = comp.GetValueString()
                        };
                        Children.Add(v);
                    }
                    // The index advances for every component, including ones without an entry, to
                    // keep entries aligned with components.
                    idx++;
                }
            }

            // The read-only timestamp appears only when DateTimeOutput is set and DateTimeInput is
            // not; Manual (21) has bit 8 clear, so it shows no timestamp.
            if ((content & Content.DateTimeInput) == 0 && (content & Content.DateTimeOutput) != 0)
            {
                Label t = new Label
                {
                    Text = obs.effectiveDateTime.ToString("g"),
                    Margin = LibStyles.Dims[10]
                };
                Children.Add(t);
            }

            if((content & Content.NotesInput) != 0)
            {
                comButton = new Button
                {
                    Style = (Style)Application.Current.Resources["ClickableTextStyle"],
                    Text = HealthStrings.measure_result_comment,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = LibStyles.Dims[10]
                };
                comButton.Clicked += OnComment;
                Children.Add(comButton);

                // The editor starts hidden and becomes visible only through OnComment, and
                // GetObservation writes a note only when it is visible.
                comment = new DralavanEditor
                {
                    Style = (Style)Application.Current.Resources["EditorStyle"],
                    HeightRequest = 100,
                    Margin = new Thickness(LibStyles.Dims[12], LibStyles.Dims[10]),
                    IsVisible = false
                };
                Children.Add(comment);
            }

            // A reference is kept, not a copy, so GetObservation changes the same observation
            // object the caller passed in.
            observation = obs;
        }

        public FhirObservation GetObservation()
        {
            if((content & Content.ComponentInput) != 0)
            {
                int idx = 0;
                foreach(FhirObsComponent comp in observation.component)
                {
                    if(comp.valueQuantity != null)
                    {
                        double v;
                        // Text that fails to parse under the current culture, such as an empty
                        // entry, leaves the existing quantity value unchanged instead of setting
                        // it to zero.
                        if (double.TryParse(entries[idx].Text, out v))
                        {
                            comp.valueQuantity.value = v;
                        }
                    }

                    idx++;
                }
            }

            // A note is written only after the user opened the editor, so an untouched layout
            // leaves existing notes unchanged.
            if ((content & Content.NotesInput) != 0 && comment.IsVisible)
            {
                if(observation.note == null)
                {
                    observation.note = new List<FhirAnnotation>();
                }
                // An existing first annotation is overwritten rather than added to, so repeated
                // calls keep one note instead of stacking several.
                if(observation.note.Count > 0)
                {
                    observation.note[0].text = comment.Text;
                } else
                {
                    observation.note.Add(new FhirAnnotation
                    {
                        text = comment.Text
                    });
                }
            }

            return observation;
        }

        /// <summary>
        /// Swaps the comment button for the editor; this is a one-way change until SetObservation
        /// rebuilds the layout.
        /// </summary>
        public void OnComment(object sender, EventArgs e)
        {
            comButton.IsVisible = false;
            comment.IsVisible = true;
        }

    }
}
