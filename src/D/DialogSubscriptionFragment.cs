/*
 * Shows one button per stored subscription, labelled with price, period and description; the
 * awaited task gives the chosen SKU.
 */
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Music.D
{
	/// <summary>
	/// Lists the stored subscription details; gives the SKU chosen, or "" when it is closed.
	/// </summary>
	public class DialogSubscriptionFragment : AppCompatDialogBase
	{
		private readonly TaskCompletionSource<string> tcs = new TaskCompletionSource<string>();

		public static Task<string> ShowDialog()
		{
			var fragment = new DialogSubscriptionFragment();
			// When the dialog cannot be shown, the caller gets "" at once instead of waiting.
			return fragment.SafeShow() ? fragment.tcs.Task : Task.FromResult(string.Empty);
		}

		public override void OnDismiss(Android.Content.IDialogInterface dialog)
		{
			base.OnDismiss(dialog);
			// Covers cancel and every other dismissal; after a button has set its SKU, this result
			// is ignored.
			tcs.TrySetResult(string.Empty);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View layout = inflater.Inflate(Resource.Layout.fragment_subscription, container, attachToRoot: false);
			var list = layout.FindViewById<LinearLayout>(Resource.Id.sku_list);
			foreach (var details in AppSettingsData.Store.Instance.SubscriptionSkuDetails)
			{
				// Each click handler captures its own details, since foreach gives every pass a
				// new variable.
				var button = new Button(Context) { Text = $"{details.Price} / {details.SubscriptionPeriod}: {details.Description}" };
				button.Click += (s, e) =>
				{
					tcs.TrySetResult(details.Sku);
					SafeDismiss();
				};
				list.AddView(button);
			}
			layout.FindViewById<View>(Resource.Id.button_cancel).Click += (s, e) => SafeDismiss();
			return layout;
		}
	}
}
