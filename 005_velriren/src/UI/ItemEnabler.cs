/*
 * Mirrors a boolean result onto a view item as one UI flag. Activate stores the item before
 * calling ActivateImpl, so the first SetEnabled call already reaches it, and subclasses call
 * SetEnabled again when data updates arrive.
 */
using VelriRen.Data;

namespace VelriRen.UI
{
    /// <summary>
    /// ItemEnabler evaluates item visibility state and sets view item status
    /// with a UiFlag.EnablerFlag.
    /// </summary>
    public abstract class ItemEnabler
    {
        private UIFlags flag;
        private bool isEnabled;
        protected ViewItem item;

        public ItemEnabler(UIFlags flag)
        {
            this.flag = flag;
        }

        public abstract bool ActivateImpl(IModelHandle handle);

        public abstract void Deactivate(IModelHandle handle);

        public bool IsEnabled()
        {
            return isEnabled;
        }

        protected void SetEnabled(bool b)
        {
            isEnabled = b;
            // With item null, only isEnabled is recorded and no flag on any view changes.
            if (b == true)
            {
                item?.SetState(flag);
            }
            else
            {
                item?.RemoveState(flag);
            }
        }
        
        public void Activate(ViewItem vi, IModelHandle handle)
        {
            item = vi;
            SetEnabled(ActivateImpl(handle));
        }
    }
}
