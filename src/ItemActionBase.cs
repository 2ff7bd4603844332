namespace Music
{
    /// <summary>
    /// What a list does with its items: a tap, and the numbered entries of an item's menu.
    /// </summary>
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
