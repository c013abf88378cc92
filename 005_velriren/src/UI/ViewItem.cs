using System;
using System.Collections.Generic;
using VelriRen.Data;
using VelriRen.Data.Node;
using VelriRen.UI.Model;

namespace VelriRen.UI
{
    /// <summary>
    /// ViewItem is the GUI element view used in FormModel and is based on DataModel nodes. 
    /// Item must override OnDataValueUpdate to implement its view reaction to data update.
    /// It implements all basic functionality, while its subclasses carry a node of a specific type.
    /// </summary>
    public abstract class ViewItem : IDataUpdateSubscriber
    {
        /// <summary>
        /// Item id as defined in Item definition file, may be null.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Id normalized in data value address format as "[form-id].[item-id]" and reclaimed from Form and Item id-s.
        /// Item id is only used if there is no form id in item file.
        /// </summary>
        public string DataPath { get; }

        /// <summary>
        /// Item label used to show item name to user, e.g. Label of a Button, may be null. 
        /// Usually DataItem will display label only if it has no MetaData.
        /// If this is null then use ContentId to get label from String Table.
        /// </summary>
        public virtual string Label { get; set; }

        /// <summary>
        /// Item info to show user when clicked, may be null.
        /// </summary>
        public string Info { get; set; }

        /// <summary>
        /// Visible state of the item, maps to the Visible flag of ViewState.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return (ViewState & UIFlags.Visible) != 0;
            }
            // Goes through SetState/RemoveState so overrides and adapter refresh apply.
            set
            {
                if (value)
                {
                    SetState(UIFlags.Visible);
                }
                else
                {
                    RemoveState(UIFlags.Visible);
                }
            }
        }

        /// <summary>
        /// Enabled state of the item, maps to the Enabled flag of ViewState.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return (ViewState & UIFlags.Enabled) != 0;
            }
            // Goes through SetState/RemoveState so overrides and adapter refresh apply.
            set
            {
                if (value)
                {
                    SetState(UIFlags.Enabled);
                }
                else
                {
                    RemoveState(UIFlags.Enabled);
                }
            }
        }

        /// <summary>
        /// Renderization amount. Three different values: basic, extra and expansive. ViewItem default render size id medium.
        /// User defined default in Form.Views and Form definition files, and specific values for item in the Item file. 
        /// Item may not all extra sizes so it is only an indication of size. RenderSize does not limit how much 
        /// data and informatiopn is presented, but helps to grow adapter display target size consistently. 
        /// </summary>
        public int RenderSize { get; set; } = RENDERSIZE_MEDIUM;

        /// <summary>
        /// Enabler expression defining if the item is enabled for a user. If expression evaluates to false it means that
        /// the item data is not available and user can't do anything with it. Expression may also be a single boolean
        /// and not need a subscription. The result affects Enabled state flag of the ViewItem.
        /// </summary>
        public string EnablerExpr { get; set; }

        /// <summary>
        /// Flag that the EnablerExpr handler will set based on the evaluation result. Default is UIFlag.Visible.
        /// Can be e.g. LabelTxt for Completed form to show that it should activate the Done menu item.
        /// </summary>
        public UIFlags EnablerFlag { get; set; } = UIFlags.Visible;

        /// <summary>
        /// ViewItem state is maintained with UIFlags. ViewItem has three independent states: visible, enabled and valid.
        /// Completed is an extra flag that indicates ViewItem has been completed and may mean that parent statemachine
        /// can continue to the next item or form.
        /// </summary>
        public UIFlags ViewState { get; protected set; } = UIFlags.Visible | UIFlags.Enabled | UIFlags.Valid;

        /// <summary>
        /// Connected data handle having leaf or group node path matching ViewItem data address or id.
        /// </summary>
        protected IModelHandle modelHandle;

        /// <summary>
        /// Item may have en EnablerExpr and subclass extensions that are endered as events one by one. 
        /// In the simple case with SubscrEnabler just a boolean value will be evaluated.
        /// In complex case item will be enabled only if all extensions rule true.
        /// </summary>
        protected ItemEnabler enabler;

        /// <summary>
        /// In some cases the gui adapter is directly referenced to the item for status update. 
        /// </summary>
        protected IAdapter guiAdapter;

        /// <summary>
        /// Set by ViewGroup when an item is added. It is null for the root, so every upward call is
        /// null-conditional.
        /// </summary>
        internal ViewGroup Parent;

        public static readonly int RENDERSIZE_MINIMAL = 0;  // text or button in row - show nothing extra
        public static readonly int RENDERSIZE_MEDIUM = 1;   // for example show invalid string
        public static readonly int RENDERSIZE_EXPANSIVE = 2; // show meta, info, groupBox,  bar chart - max amount of information

        public ViewItem(string id = null, string dataPath = null)
        {
            Id = id;
            DataPath = dataPath;
        }

        /// <summary>
        /// Falls back from Id to Label, then to an empty string, and never returns null.
        /// </summary>
        protected string GetName()
        {
            if (Id != null)
            {
                return Id;
            }
            if (Label != null)
            {
                return Label;
            }
            return "";
        }

        /// <summary>
        /// Copies definition properties only: no state, handle, enabler, adapter or Parent. Called
        /// with null it returns null, so subclasses create the instance and pass it in.
        /// </summary>
        public virtual ViewItem CloneDef(ViewItem vi = null)
        {
            if (vi != null)
            { 
                vi.Label = Label;
                vi.Info = Info;
                vi.RenderSize = RenderSize;
                vi.EnablerExpr = EnablerExpr;
                vi.EnablerFlag = EnablerFlag;
            }
            return vi;
        }

        public virtual IGroupNode GetAsNode()
        {
            // The root node is named after the runtime type, so subclasses appear under their own
            // names.
            IGroupNode root = new DataGroupNode(GetType().Name);
            root.AddNode(new DataValueNode("Id", Id));
            root.AddNode(new DataValueNode("DataPath", DataPath));
            root.AddNode(new DataValueNode("Label", Label));
            root.AddNode(new DataValueNode("Info", Info));
            root.AddNode(new DataValueNode("RenderSize", RenderSize));
            root.AddNode(new DataValueNode("ViewState", ViewState.ToString()));
            root.AddNode(new DataValueNode("EnablerExpr", EnablerExpr));
            root.AddNode(new DataValueNode("EnablerFlag", EnablerFlag.ToString()));
            return root;
        }

        /// <summary>
        /// Set state and pass to parent.
        /// </summary>
        /// <param name="flag">Single flag or ORed combination of flags</param>
        public virtual void SetState(UIFlags flag)
        {
            // Refresh receives the flags as passed. Only Valid triggers the parent's recheck.
            ViewState |= flag;
            guiAdapter?.Refresh(flag);
            if ((flag & UIFlags.Valid) != 0)
            {
                Parent?.ChildValid(this, true);
            }
        }

        public virtual void RemoveState(UIFlags flag)
        {
            // Clearing Valid makes every ancestor invalid at once through ChildValid.
            ViewState &= ~flag;
            guiAdapter?.Refresh(flag);
            if ((flag & UIFlags.Valid) != 0)
            {
                Parent?.ChildValid(this, false);
            }
        }

        public bool HasState(UIFlags flag)
        {
            return (ViewState & flag) != 0;
        }

        /// <summary>
        /// Connect to data Handle. Subclasses must override and call base method to connect to data handle property. 
        /// If there is DataPath then set as data handle root. May ise metadata of individual nodes in data model
        /// to specify functioning.
        /// </summary>
        /// <param name="handle"></param>
        public virtual void DataCon(IModelHandle handle, IDataUnitRegistry dur)
        {
            if (DataPath != null)
            { // Get subgroup handle for this view item
                modelHandle = handle.GetModelHandle(DataPath, DataNodeType.GROUP);
            }

            // Get enabler and add subscription on handle and subscribing path
            if (EnablerExpr != null)
            {
                // The enabler needs a handle to subscribe on. Without a DataPath, a handle with a
                // null path and no node type is taken from the given handle.
                if (modelHandle == null)
                {
                    modelHandle = handle.GetModelHandle(null, DataNodeType.NONE);
                }
                ParseEnabler(handle);
            }
        }

        /// <summary>
        /// Disconnect from Data Handle. 
        /// </summary>
        /// <param name="handle"></param>
        public virtual void DataDiscon(IModelHandle handle)
        {
            if (modelHandle != null)
            {
                // The handle is released to the handle passed in, which should be the one given to
                // DataCon.
                handle.RemoveModelHandle(modelHandle);
            }
            modelHandle = null;
            // The enabler is dropped here, so a reconnect parses EnablerExpr again.
            enabler = null;
        }

        /// <summary>
        /// Parser enabler expression with assumption that it returns boolean.
        /// </summary>
        /// <param name="contextHandle"></param>
        protected void ParseEnabler(IModelHandle contextHandle)
        {
            // Any of =, > or < makes the text a boolean expression. Otherwise the whole text is
            // treated as one path to subscribe to.
            if (EnablerExpr.Contains("=") || EnablerExpr.Contains(">") || EnablerExpr.Contains("<"))
            {   
                // parse enabler expression as a boolean expression with possible path variables   
                ExprParser parser = new ExprParser();
                ExprNode node = parser.Parse(EnablerExpr, contextHandle);
                // A non-boolean expression throws out of DataCon, so the item is left without an
                // enabler.
                if (node.DataType == MetaType.BOOLEAN)
                {
                    IList<string> paths = new List<string>();
                    foreach (IDataPath path in parser.ParsedPaths)
                    {
                        paths.Add(path.ToString());
                    }
                    enabler = new ExprEnabler(EnablerFlag, node, paths);
                }
                else
                    throw new ExprEvaluationException("EnablerExpr must be boolean");
            }
            else
            {   // just subscribe path from expression
                enabler = new SubscrEnabler(EnablerFlag, EnablerExpr);
            }
        }

        public virtual void Activate()
        {
            enabler?.Activate(this, modelHandle);
        }

        public virtual void Deactivate()
        {
            enabler?.Deactivate(modelHandle);
        }

        /// <summary>
        /// Find item by method of access.
        /// </summary>
        /// <param name="itemId"></param>
        /// <returns></returns>
        public virtual ViewItem FindItem(string itemId)
        {
            if (Id == itemId)
            {
                return this;
            }
            return null;
        }
        
        public virtual void OnShown(IAdapter ad)
        {
            // The adapter must be non-null here. It is stored before the full refresh so that
            // later state changes reach it.
            guiAdapter = ad;  // any init data etc
            guiAdapter.Refresh(UIFlags.All);
        }

        public virtual void OnHidden(IAdapter ad)
        {
            guiAdapter = null;  // any init data etc
        }

        /// <summary>
        /// DisplayInfo called by an item wishing to display its Info in Widget. ViewItem passes this to its guiAdapter. 
        /// This item set as default. 
        /// </summary>
        /// <param name="vi"></param>
        public virtual void DisplayInfo(ViewItem vi = null)
        {
            // Climbs the Parent chain carrying the item that asked. Without an overriding
            // ancestor, the request ends silently at the root.
            if (vi == null)
            {
                Parent?.DisplayInfo(this);
            }
            else
            {
                Parent?.DisplayInfo(vi);
            }
        }

        /// <summary>
        /// Generic data update event. Only updates guiAdapter, subclasses override with own implementations.
        /// </summary>
        /// <param name="handle"></param>
        public virtual void OnDataValueUpdate(IModelHandle handle)
        {
            guiAdapter?.Refresh(UIFlags.Changed);
            // Valid is toggled only on a real change, so the parent's ChildValid runs once per
            // transition.
            if (handle.IsValid && !HasState(UIFlags.Valid))
            {
                SetState(UIFlags.Valid);
            }
            else if (!handle.IsValid && HasState(UIFlags.Valid))
            {
                RemoveState(UIFlags.Valid);
            }
        }

        /// <summary>
        ///  If called from the child node, consumes event and update status.
        /// </summary>
        /// <param name="item"></param>
        public virtual void OnDone(ViewItem item = null)
        {
            // Completed and Active change without an adapter refresh. The parent is told even when
            // Parent of this item is a group that consumes child Done events.
            ViewState |= UIFlags.Completed;
            ViewState &= ~UIFlags.Active;
            Parent?.OnDone(this);
        }
    }
}
