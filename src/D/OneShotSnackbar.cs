using System;
using System.Threading.Tasks;

namespace Music.D
{
	/// <summary>
	/// Shared notice with no dismissal handling; spaces successive requests apart.
	/// </summary>
	public sealed class OneShotSnackbar : SnackbarManager
	{
		public static readonly OneShotSnackbar Instance = new OneShotSnackbar();

		private DateTimeOffset lastRequestTime = DateTimeOffset.MinValue;

		public async void Show(string text, int duration, (string Text, Action Action)? button = null)
		{
			var minDiff = TimeSpan.FromMilliseconds(2500);
			var now = DateTimeOffset.UtcNow;
			// A request within 2.5 s of the previous one waits a full 2.5 s, not just the
			// remainder, and 2.5 s after a previous one that still waits: its time is taken at once.
			if (!CommonUtilities.TimePassThan(lastRequestTime.UtcTicks, minDiff))
			{
				lastRequestTime = (lastRequestTime > now ? lastRequestTime : now) + minDiff;
				await Task.Delay(lastRequestTime - now);
			}
			else
			{
				lastRequestTime = now;
			}

			// Newlines are stripped before display.
			RequestShow(CommonUtilities.StripNewLines(text), duration, button);
		}

		protected override void OnDismissed(bool isEmpty)
		{
		}
	}
}
