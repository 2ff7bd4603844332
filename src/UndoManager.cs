/*
 * Passes undoable removals to the single undo snackbar; each transaction carries the callback that
 * Undo runs and the save-and-notify task that Commit starts without awaiting.
 */
using Music.D;

namespace Music
{
    public sealed class UndoManager
    {
        public static readonly UndoManager Instance = new UndoManager();

        public void CreateTransaction(UndoTransaction transaction)
        {
            UndoSnackbar.Instance.CreateTransaction(transaction);
        }

        /// <summary>
        /// A pending removal of RemoveCount items that ends in either Undo or Commit.
        /// </summary>
        public sealed class UndoTransaction
        {
            private readonly Action doAction;
            private readonly Func<Task> saveAndNotify;

            public UndoTransaction(int removeCount, Action doAction, Func<Task> saveAndNotify)
            {
                RemoveCount = removeCount;
                this.doAction = doAction;
                this.saveAndNotify = saveAndNotify;
            }

            public int RemoveCount { get; }

            public void Undo()
            {
                doAction();
            }

            public void Commit()
            {
                // saveAndNotify is called only from Commit, and the task it returns is not
                // awaited.
                CommonUtilities.FireAndForget(saveAndNotify());
            }
        }
    }
}
