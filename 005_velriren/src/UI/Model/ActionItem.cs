using System.Collections.Generic;
using VelriRen.Data;
using VelriRen.Data.Node;

namespace VelriRen.UI.Model
{
    /// <summary>
    /// ActionItem binds either a received or generic Action with the GUI. It can hold any data, or bypass the held data form and just use the data. 
    /// </summary>
    public class ActionItem : ViewItem
    {
        public const int MES_BACK = 100;

        public DataMessageDef Message { get; set; }
        public event ActionClickEvent OnClickEvent;

        public ActionItem(string id = null, string dataPath = null, DataMessageDef mes = null) : base(id, dataPath)
        {
            Message = mes;
        }

        /// <summary>
        /// Clone item as read from the file. Vi is normally an empty instance. If vi is null then a new ActionItem is created.
        /// </summary>
        /// <param name="vi"></param>
        /// <returns></returns>
        public override ViewItem CloneDef(ViewItem vi = null)
        {
            if (vi == null)
            {
                vi = new ActionItem(Id, DataPath, Message);
            }
            base.CloneDef(vi);

            return vi;
        }

        public override IGroupNode GetAsNode()
        {
            IGroupNode root = base.GetAsNode();

            // The Message group is written only when a Message is set, so a node without it has
            // none.
            if (Message != null)
            {
                IGroupNode mf = new DataGroupNode("Message");
                mf.AddNode(new DataValueNode("Address", Message.Address));
                mf.AddNode(new DataValueNode("Id", Message.Id));
                root.AddNode(mf);
            }
            return root;
        }

        public virtual void OnClick()
        {
            IDataNode data = null;
            if (modelHandle != null)
            {
                // Only the first cloned node is passed on. A null or empty list leaves data null.
                IList<IDataNode> nodes = modelHandle.GetClonedNodes(null, false);
                if (nodes != null && nodes.Count > 0)
                {
                    data = nodes[0];
                }
            }

            // A subscribed click handler takes precedence, and the Message is then never sent.
            if (OnClickEvent != null)
            {
                OnClickEvent(this, data);
            }
            else if (Message != null)
            {
                // Default data is built from MetaData only when the model handle supplied no node.
                if (Message.MetaData != null && data == null)
                {
                    CreateNodes cn = new CreateNodes(Message.MetaData);
                    cn.Execute(null);
                    data = cn.Target;
                }
                DataMessage dm = new DataMessage(Message.Address, Message.Id, data);
                // With no Parent the message is dropped without notice.
                Parent?.SendMessage(dm);
            }
        }

        public delegate void ActionClickEvent(ActionItem sender, IDataNode data);
    }
}
