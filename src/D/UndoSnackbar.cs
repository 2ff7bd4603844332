using System.Collections.Generic;
using System.Linq;

namespace Music.D
{
	/// <summary>
	/// Collects removal transactions and offers one undo for all of them; they are committed only
	/// once every undo snackbar is gone.
	/// </summary>
	public sealed class UndoSnackbar : SnackbarManager
	{
		public static readonly UndoSnackbar Instance = new UndoSnackbar();

		private readonly BurstManager burstManager = new BurstManager(600);
		private readonly Queue<UndoManager.UndoTransaction> transactions = new Queue<UndoManager.UndoTransaction>();
		private int waitingCount;

		public async void CreateTransaction(UndoManager.UndoTransaction transaction)
		{
			transactions.Enqueue(transaction);
			waitingCount++;

			// During a burst, the transaction is only queued; a later call shows the combined
			// count.
			bool isBursting = await burstManager.IsBursting();
			waitingCount--;
			if (isBursting)
			{
				return;
			}

			// The count is the sum over all pending transactions, e.g. removals of 3 and 2 show 5.
			RequestShow(PlatformUtilities.FormatUnicodeWrap(AppResource.String.snackbar_title_removed, transactions.Sum(k => k.RemoveCount), "n0"),
				5000, (AppResource.String.snackbar_button_undo, Undo));
		}

		protected override void OnDismissed(bool isEmpty)
		{
			// Committing while a newer undo snackbar is still visible, or still waits out the
			// burst, would make its undo button do nothing for those items.
			if (isEmpty && waitingCount == 0)
			{
				while (transactions.Count > 0)
				{
					transactions.Dequeue().Commit();
				}
			}
		}

		private void Undo()
		{
			while (transactions.Count > 0)
			{
				transactions.Dequeue().Undo();
			}
		}
	}
}
