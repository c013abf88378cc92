/*
 * Turns a tree of UI model items into Xamarin adapter objects. CreateFormAdapter picks the
 * form-level adapter. CreatePageAdapter wraps a group's direct children in a PageAdapter.
 * CreateAdapter chooses one adapter per item by testing its runtime type in a fixed order,
 * recursing into group children. Form, multi-page and repeat adapters are handed this factory
 * itself. Init must supply the logger before CreatePageAdapter or CreateAdapter run, since both
 * dereference it and the field stays null until then.
 */
using VelriRen.Log;
using VelriRen.UI;
using VelriRen.UI.Model;

namespace VelriRen.XF.Adapters
{
    public class AdapterFactory
    {
        private Logger log = null!;

        public AdapterFactory()
        {
        }

        public void Init(Logger l)
        {
            this.log = l;
        }

        public FormAdapter CreateFormAdapter(FormModel form)
        {
            if (form is MultiPageModel mf)
            {
                return new MultiPageAdapter(mf, this);
            }
            else
            {
                return new FormAdapter(form, this);
            }
        }

        // encapsulates in PageAdapter
        public PageAdapter CreatePageAdapter(ViewGroup fg)
        {
            PageAdapter pa = new PageAdapter(fg);
            this.log.Debug("Created PageAdapter $", fg.Label);
            XamAdapter a;
            foreach (ViewItem vi in fg)
            {
                a = this.CreateAdapter(vi);
                pa.AddChild(a);
            }
            return pa;
        }

        /// <summary>
        /// The first matching test wins, so order matters. Page references, repeats, groups,
        /// labels, actions and raw data are matched whatever their enabled state, while every later
        /// kind is reached only when the item is enabled. The result is null when nothing matches.
        /// </summary>
        public virtual XamAdapter CreateAdapter(ViewItem? vi)
        {
            XamAdapter? a = null;
            if (vi is FormPage fpi)
            {
                a = new PageRefAdapter(fpi);
            }
            else if (vi is RepeatItem ritem)
            {
                a = new RepeatAdapter(ritem, this);
            }
            else if (vi is ViewGroup group)
            {
                GroupAdapter ga;
                // Minimal-size groups render as a table, others as a plain group. Either way each
                // child is adapted recursively and added in model order.
                if (group.RenderSize == ViewItem.RENDERSIZE_MINIMAL)
                {
                    ga = new TableAdapter(group);
                }
                else
                {
                    ga = new GroupAdapter(group);
                }
                foreach (ViewItem child in group)
                {
                    XamAdapter chadapter = this.CreateAdapter(child);
                    ga.AddChild(chadapter);
                }
                a = ga;
            }
            else if (vi is LabelItem)
            {
                a = new LabelAdapter(vi);
            }
            else if (vi is ActionItem btn)
            {
                a = new ButtonAdapter(btn);
            }
            else if (vi is RawDataItem pack)
            {
                a = new RawDataAdapter(pack);
            }
            else if (!vi.HasState(UIFlags.Enabled))
            {
                if (vi is DataItem od)
                {
                    a = new OutputAdapter(od);
                }
            }
            else if (vi is ToggleItem tog)
            {
                if (tog.RenderSize == ViewItem.RENDERSIZE_EXPANSIVE)
                {
                    a = new ToggleAdapter(tog);
                }
                else
                {
                    a = new CheckboxAdapter(tog);
                }
            }
            else if (vi is RangeItem range)
            {
                a = new RangeAdapter(range);
            }
            else if (vi is ChoiceItem ch)
            {
                // Multi-choice items always use the list; single-choice items use it only when
                // expansive, falling back to a dropdown.
                if (ch.MultiChoice)
                {
                    a = new ChoiceListAdapter(ch);
                }
                else if (ch.RenderSize == ViewItem.RENDERSIZE_EXPANSIVE)
                {
                    a = new ChoiceListAdapter(ch);
                }
                else
                {
                    a = new DropdownAdapter(ch);
                }
            }
            else if (vi is DateTimeItem dt)
            {
                a = new DateTimeAdapter(dt);
            }
            else if (vi is TimespanItem tspan)
            {
                a = new TimespanAdapter(tspan);
            }
            else if (vi is IconItem img)
            {
                a = new IconAdapter(img);
            }
            else if (vi is DataItem input)
            {
                if (input.RenderSize == ViewItem.RENDERSIZE_EXPANSIVE)
                {
                    a = new EditorAdapter(input);
                }
                else
                {
                    a = new InputAdapter(input);
                }
            }
            // The missing-adapter warning and the success message are both written only when debug
            // logging is on.
            if (this.log.IsDebug())
            {
                if (a == null)
                {
                    this.log.Warn("Could not create Xamarin Adapter for ViewItem $", vi.Label);
                }
                else
                {
                    this.log.Debug($"Created Xamarin Adapter {a.GetType().Name} for ViewItem {vi.Label}");
                }
            }
            return a;
        }
    }
}
