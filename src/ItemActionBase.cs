/*
 * Base for row actions. Both hooks do nothing unless a subclass overrides them.
 */
namespace Music
{
    public abstract class ItemActionBase<T>
    {
        public virtual void InvokeClickAction(T item)
        {
        }

        public virtual void InvokeItemAction(T item, int actionIndex)
        {
        }
    }
}
