/*
 * Shows a Material snackbar on the current running activity and queues every snackbar it shows, in
 * show order. On a dismissal the subclass is told whether the queue is empty. If no activity is
 * current and running, the text goes to a debug toast instead.
 */
using Android.Views;
using Android.Widget;
using Google.Android.Material.Snackbar;
using System;
using System.Collections.Generic;

namespace Music.D
{
	public abstract class SnackbarManager : Snackbar.Callback
	{
		private readonly Queue<Snackbar> requestedSnackbars = new Queue<Snackbar>();

		public void RequestShow(string text, int duration, (string Text, Action Action)? button = null)
		{
			if (!ActivityBase.ExecuteIfCurrentAndRunning(text, activity =>
			{
				var snackbar = Snackbar.Make(activity.BottomSheetLayout, text, duration);
				if (button != null)
				{
					snackbar.SetAction(button.Value.Text, v => button.Value.Action());
				}

				var textView = snackbar.View.FindViewById<TextView>(Resource.Id.snackbar_text);
				AndroidHelper.SetTextColor(textView, Resource.Color.material_text_color_white, activity);
				AndroidHelper.SetBackgroundColor(snackbar.View, Resource.Color.material_snackbar_background_color, activity);

				snackbar.AddCallback(this);
				requestedSnackbars.Enqueue(snackbar);
				snackbar.Show();
			}))
			{
				Logger.ShowDebugToast(text);
			}
		}

		public override void OnDismissed(Snackbar snackbar, int evt)
		{
			base.OnDismissed(snackbar, evt);

			// Entries ahead of the dismissed snackbar are dropped along with it. If it isn't in
			// the queue at all, the whole queue is emptied.
			while (requestedSnackbars.Count > 0)
			{
				if (ReferenceEquals(requestedSnackbars.Dequeue(), snackbar))
				{
					break;
				}
			}

			OnDismissed(requestedSnackbars.Count == 0);
		}

		protected abstract void OnDismissed(bool isEmpty);
	}
}
