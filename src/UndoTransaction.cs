/*
 * Holds an undoable step: a count and display format text, plus two callbacks, one to reverse the
 * step and one to make it final. Either callback may be null, in which case calling it does
 * nothing.
 */
using System;

namespace Music
{
    public class UndoTransaction
    {
        private readonly Action undoAction;
        private readonly Action commitAction;

        public UndoTransaction(int removeCount, string formatText, Action undoAction, Action commitAction)
        {
            RemoveCount = removeCount;
            FormatText = formatText;
            this.undoAction = undoAction;
            this.commitAction = commitAction;
        }

        public int RemoveCount { get; }

        public string FormatText { get; }

        public void Undo()
        {
            undoAction?.Invoke();
        }

        public void Commit()
        {
            commitAction?.Invoke();
        }
    }
}
