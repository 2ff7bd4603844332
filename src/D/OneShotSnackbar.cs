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
			// A request within 2.5 s of the previous one waits a full 2.5 s, not just the
			// remainder.
			if (!CommonUtilities.TimePassThan(lastRequestTime.UtcTicks, minDiff))
			{
				await Task.Delay(minDiff);
			}

			lastRequestTime = DateTimeOffset.UtcNow;

			// Newlines are stripped before display.
			RequestShow(CommonUtilities.StripNewLines(text), duration, button);
		}

		protected override void OnDismissed(bool isEmpty)
		{
		}
	}
}
