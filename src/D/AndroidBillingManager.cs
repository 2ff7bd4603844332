/*
 * Implements subscription billing on Android on top of the Play Billing client library. The public
 * overrides pass each call to a nested helper, which makes a new helper instance for every query
 * or purchase. Each instance builds and connects its own BillingClient, waits on its
 * TaskCompletionSource fields until the library's listener callbacks complete them, then ends the
 * connection. A purchase looks up the SKU's details, launches the billing flow and waits for
 * OnPurchasesUpdated, which acknowledges the purchase if needed. The response code is then turned
 * into a PurchaseResult, and the purchased SKUs and cancel count are saved in the app settings
 * store.
 */
using Android.BillingClient.Api;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace Music.D
{
	public class AndroidBillingManager : BillingManager
	{
		public override Task<(OrdinalIgnoreCaseStringSet, ICollection<SubscriptionSkuDetails>)> QueryPurchasesAndSkuDetails_NullIfFailed(string[] skusToQueryDetails)
		{
			return BillingClientManager.QueryPurchasesAndSkuDetails_NullIfFailed(skusToQueryDetails);
		}

		public override Task<PurchaseResult> PurchaseWithOneClick()
		{
			return BillingClientManager.PurchaseWithOneClick();
		}

		public override Task PurchaseWithDialog_NullIfNoSkuDetails()
		{
			return BillingClientManager.PurchaseWithDialog_NullIfNoSkuDetails();
		}

		/// <summary>
		/// Extends Java.Lang.Object so the Java billing library can take it as a listener. An
		/// instance serves one operation, and its callbacks complete whichever TaskCompletionSource
		/// that operation set before calling into the client.
		/// </summary>
		private class BillingClientManager : Java.Lang.Object, IBillingClientStateListener, IPurchasesUpdatedListener, ISkuDetailsResponseListener
		{
			/// <summary>
			/// Set only while Purchase_Impl waits for OnPurchasesUpdated, so the callback can
			/// acknowledge through the same connected client. It is cleared in that method's
			/// finally block.
			/// </summary>
			private BillingClient? billingClient;
			/// <summary>
			/// Awaited by GetClient_NoThrow. It resolves to true only when setup finishes with Ok.
			/// </summary>
			private TaskCompletionSource<bool>? serviceConnectedTcs;
			/// <summary>
			/// A null result means the flow ended without a usable callback, for example after an
			/// exception or once the finally block has run.
			/// </summary>
			private TaskCompletionSource<BillingResponseCode?>? purchaseTcs;
			/// <summary>
			/// A null result means the details query failed.
			/// </summary>
			private TaskCompletionSource<Dictionary<string, SubscriptionSkuDetails>?>? skuDetailsTcs;

			public static Task<(OrdinalIgnoreCaseStringSet?, ICollection<SubscriptionSkuDetails>?)> QueryPurchasesAndSkuDetails_NullIfFailed(string[] skusToQueryDetails)
			{
				// A new instance for every query keeps its pending task fields apart from those of
				// any purchase running at the same time.
				return new BillingClientManager().QueryPurchasesAndSkuDetails_NullIfFailed_Impl(skusToQueryDetails);
			}

			public static async Task<PurchaseResult> PurchaseWithOneClick()
			{
				var oneClickSubscriptionSkus = AppSettingsData.Store.Instance.AppConfig!.OneClickSubscriptionSkus;
				if (string.IsNullOrEmpty(oneClickSubscriptionSkus)) { return PurchaseResult.SubscribeErrorNoSkus; }

				// The helper's return value is used as the one SKU to buy.
				oneClickSubscriptionSkus = Plugin.MediaManager.Abstractions.RandomHelper.GetRandomIdFromSemicolonSeparated(oneClickSubscriptionSkus);
				var scopedResult = await Purchase(oneClickSubscriptionSkus, nameof(PurchaseWithOneClick));

				// Any result other than Subscribed, a user cancel included, falls back to the
				// dialog. If the dialog can't be offered because there are no SKU details, it
				// returns null and the first result is kept. Example: one-click gives
				// SubscribeCanceled and the dialog gives null, so SubscribeCanceled is returned.
				if (scopedResult != PurchaseResult.Subscribed)
				{
					scopedResult = await PurchaseWithDialog_NullIfNoSkuDetails() ?? scopedResult;
				}

				return scopedResult;
			}

			public static async Task<PurchaseResult?> PurchaseWithDialog_NullIfNoSkuDetails()
			{
				var data = AppSettingsData.Store.Instance;
				// SKU details are refreshed once if empty. If they are still empty, null tells the
				// caller that no dialog was shown.
				if (data.SubscriptionSkuDetails.Count == 0)
				{
					await data.UpdatePurchasesAndSkuDetailsIfNeeded();
					if (data.SubscriptionSkuDetails.Count == 0) { return null; }
				}

				var sku = await DialogSubscriptionFragment.ShowDialog();

				// A null or empty SKU from the dialog counts as a cancel, just like UserCancelled
				// from the billing flow in Purchase.
				if (string.IsNullOrEmpty(sku))
				{
					data.SubscribeCancelCount++;
					await AppSettingsData.Store.SaveAsync();
					Logger.LogEvent(nameof(BillingClientManager), ("SubscribeCancelCount", data.SubscribeCancelCount.ToString(CultureInfo.InvariantCulture)));
					return PurchaseResult.SubscribeCanceled;
				}

				var scopedResult = await Purchase(sku, nameof(PurchaseWithDialog_NullIfNoSkuDetails));
				return scopedResult;
			}

			public void OnBillingSetupFinished(BillingResult result)
			{
				Logger.LogEvent_Silence(nameof(BillingClientManager), (nameof(IBillingClientStateListener), $"{nameof(IBillingClientStateListener.OnBillingSetupFinished)} ResponseCode: {result.ResponseCode}"));
				// TrySetResult, because GetClient_NoThrow's finally block may already have
				// completed or cleared this task.
				serviceConnectedTcs?.TrySetResult(result.ResponseCode == BillingResponseCode.Ok);
			}

			public void OnBillingServiceDisconnected()
			{
				Logger.LogEvent(nameof(BillingClientManager), (nameof(IBillingClientStateListener), nameof(IBillingClientStateListener.OnBillingServiceDisconnected)));
				// A disconnect before setup completes counts as a failed connection. After
				// GetClient_NoThrow returns, the field is null and this has no effect.
				serviceConnectedTcs?.TrySetResult(false);
			}

			/// <summary>
			/// Declared async void because the listener method returns void, yet acknowledging has
			/// to be awaited. Only the first purchase in the list is examined.
			/// </summary>
			public async void OnPurchasesUpdated(BillingResult result, IList<Android.BillingClient.Api.Purchase>? purchases)
			{
				var firstPurchase = purchases?.FirstOrDefault();
				var extraDebugInfo = result.ResponseCode == BillingResponseCode.Ok && purchases == null ? " (Unexpected)" : string.Empty;
				Logger.LogEvent(nameof(BillingClientManager), (nameof(IPurchasesUpdatedListener.OnPurchasesUpdated), $"ResponseCode: {result.ResponseCode} Count: {purchases?.Count} PurchaseState: {firstPurchase?.PurchaseState} Ack: {firstPurchase?.IsAcknowledged} AutoRenew: {firstPurchase?.IsAutoRenewing} Sku: {string.Join(',', firstPurchase?.Skus ?? new string[0])}{extraDebugInfo}"));

				// Non-Ok codes such as UserCancelled pass through as they are. Ok with no
				// purchase, or with one not in the Purchased state, becomes Error. An acknowledged
				// purchase gives Ok. Otherwise the acknowledge call's code is passed on.
				if (result.ResponseCode != BillingResponseCode.Ok)
				{
					purchaseTcs?.TrySetResult(result.ResponseCode);
				}
				else if (firstPurchase == null || firstPurchase.PurchaseState != PurchaseState.Purchased)
				{
					purchaseTcs?.TrySetResult(BillingResponseCode.Error);
				}
				else if (firstPurchase.IsAcknowledged)
				{
					purchaseTcs?.TrySetResult(BillingResponseCode.Ok);
				}
				else
				{
					// Null when the callback arrives after Purchase_Impl's finally block has
					// cleared the field.
					if (billingClient != null)
					{
						var scopedResult = await AcknowledgePurchaseNoThrow(firstPurchase.PurchaseToken, billingClient);
						purchaseTcs?.TrySetResult(scopedResult);
					}
					else
					{
						Logger.LogEvent(nameof(BillingClientManager), ("AcknowledgePurchase", "BillingClientNull"));
						purchaseTcs?.TrySetResult(BillingResponseCode.Error);
					}
				}
			}

			public void OnSkuDetailsResponse(BillingResult result, IList<SkuDetails>? skus)
			{
				// Entries with any blank SKU, price, period or description are dropped. The rest
				// are keyed by SKU with the default case-sensitive comparer.
				var skuDetails = skus?.Where(k => !string.IsNullOrWhiteSpace(k.Sku) && !string.IsNullOrWhiteSpace(k.Price) &&
					!string.IsNullOrWhiteSpace(k.SubscriptionPeriod) && !string.IsNullOrWhiteSpace(k.Description)).Select(k => new SubscriptionSkuDetails(k.Sku!, k.Price!, k.SubscriptionPeriod!, k.Description!)).ToDictionary(k => k.Sku);
				var extraDebugInfo = result.ResponseCode == BillingResponseCode.Ok && skuDetails == null ? " (Unexpected)" : string.Empty;
				Logger.LogEvent_Silence(nameof(BillingClientManager), (nameof(ISkuDetailsResponseListener.OnSkuDetailsResponse), $"ResponseCode: {result.ResponseCode} Count: {skuDetails?.Count}{extraDebugInfo}"));
				// A non-Ok code yields null even if details were parsed, and so does Ok with a
				// null list.
				skuDetailsTcs?.TrySetResult(result.ResponseCode == BillingResponseCode.Ok ? skuDetails : null);
			}

			/// <summary>
			/// Turns the flow's code into a PurchaseResult. Null or any unlisted code gives
			/// SubscribeError. Ok and ItemAlreadyOwned both record the SKU as purchased and save.
			/// UserCancelled increments and saves the cancel count.
			/// </summary>
			private static async Task<PurchaseResult> Purchase(string skuToPurchase, string caller)
			{
				var data = AppSettingsData.Store.Instance;
				var env = new BillingClientManager();
				var scopedResult = await env.Purchase_Impl(skuToPurchase);

				if (scopedResult == null)
				{
					return PurchaseResult.SubscribeError;
				}
				else if (scopedResult is BillingResponseCode.Ok or BillingResponseCode.ItemAlreadyOwned)
				{
					Logger.LogEvent(nameof(BillingClientManager),
						("Subscriber_Sku", $"{skuToPurchase} ({caller})"),
						("Subscriber_Country", PlatformUtilities.GetTwoLetterCountryCode()),
						("Subscriber_CancelCount", data.SubscribeCancelCount.ToString(CultureInfo.InvariantCulture)),
						("Subscriber_InstallDuration", CommonUtilities.GetNumberBucket(data.GetInstallDuration().TotalDays, firstBucketMax: 10)),
						("Subscriber_PlayCount", CommonUtilities.GetNumberBucket(data.PlayCount, firstBucketMax: 50)));
					// ItemAlreadyOwned reaches this line too, so an existing subscription is
					// recorded the same way as a new one.
					data.PurchasedSubscriptionSkus.Add(skuToPurchase);
					await AppSettingsData.Store.SaveAsync();
					return PurchaseResult.Subscribed;
				}
				else if (scopedResult == BillingResponseCode.UserCancelled)
				{
					data.SubscribeCancelCount++;
					await AppSettingsData.Store.SaveAsync();
					Logger.LogEvent(nameof(BillingClientManager), ("SubscribeCancelCount", data.SubscribeCancelCount.ToString(CultureInfo.InvariantCulture)));
					return PurchaseResult.SubscribeCanceled;
				}
				else
				{
					return PurchaseResult.SubscribeError;
				}
			}

			/// <summary>
			/// Tries up to five times and waits i seconds after failed attempt i, the fifth
			/// included. If every attempt fails, that is 1+2+3+4+5 = 15 s of waiting, and the last
			/// code is returned. Exceptions become Error.
			/// </summary>
			private static async Task<BillingResponseCode> AcknowledgePurchaseNoThrow(string token, BillingClient billingClient)
			{
				try
				{
					var acknowledgePurchaseParams = AcknowledgePurchaseParams.NewBuilder().SetPurchaseToken(token).Build();

					BillingResult? result = null;
					for (var i = 1; i <= 5; i++)
					{
						result = await billingClient.AcknowledgePurchaseAsync(acknowledgePurchaseParams);
						Logger.LogEvent(nameof(BillingClientManager), ("AcknowledgePurchase", $"({i}) ResponseCode: {result.ResponseCode} DebugMessage: {result.DebugMessage}"));
						if (result.ResponseCode == BillingResponseCode.Ok)
						{
							break;
						}
						await Task.Delay(1000 * i);
					}

					// Never null here, because the loop runs at least once.
					return result!.ResponseCode;
				}
				catch (Exception e)
				{
					Logger.LogEvent(nameof(BillingClientManager), ("AcknowledgePurchase", "Exception: " + e.Message));
					return BillingResponseCode.Error;
				}
			}

			/// <summary>
			/// Queries details for this single SKU and launches the flow with the first entry
			/// returned. A failed query, a non-Ok launch or an exception all fall through to the
			/// null at the end.
			/// </summary>
			private async Task<BillingResponseCode?> Purchase_Impl(string sku)
			{
				// The using block disposes the client after the finally block has ended its
				// connection.
				using (var billingClient = await GetClient_NoThrow())
				{
					if (billingClient != null)
					{
						try
						{
							var querySkuDetailsParams = SkuDetailsParams.NewBuilder().SetSkusList(new[] { sku }).SetType(BillingClient.SkuType.Subs).Build();
							var skuDetailsResult = await billingClient.QuerySkuDetailsAsync(querySkuDetailsParams);

							if (skuDetailsResult.Result.ResponseCode == BillingResponseCode.Ok && skuDetailsResult.SkuDetails?.Count > 0)
							{
								var purchaseParams = BillingFlowParams.NewBuilder().SetSkuDetails(skuDetailsResult.SkuDetails[0]).Build();

								// Both fields are set before LaunchBillingFlow, so
								// OnPurchasesUpdated finds them however soon it arrives.
								this.billingClient = billingClient;
								purchaseTcs = new TaskCompletionSource<BillingResponseCode?>();
								var result = billingClient.LaunchBillingFlow(App.Instance.CurrentActivity, purchaseParams);
								Logger.LogEvent(nameof(BillingClientManager), (nameof(BillingClient.LaunchBillingFlow), $"ResponseCode: {result.ResponseCode}"));
								if (result.ResponseCode == BillingResponseCode.Ok)
								{
									// Waits until OnPurchasesUpdated completes the task. That may
									// take as long as the user stays in the purchase screen.
									return await purchaseTcs.Task;
								}
							}
						}
						catch (Exception e)
						{
							Logger.LogEvent(nameof(BillingClientManager), (nameof(BillingClient.LaunchBillingFlow), "Exception: " + e.Message));
						}
						finally
						{
							billingClient.EndConnection();
							this.billingClient = null;
							// Releases any waiter with null. This has no effect if the callback
							// already completed the task.
							purchaseTcs?.TrySetResult(null);
							purchaseTcs = null;
						}
					}
				}

				return null;
			}

			/// <summary>
			/// The two tuple items are filled independently, and each stays null when its own step
			/// fails. Item2 keeps the order of skusToQueryDetails and skips SKUs the response
			/// lacks. Example: asking for ["a","b"] with details only for "b" gives Item2 = [b].
			/// </summary>
			private async Task<(OrdinalIgnoreCaseStringSet?, ICollection<SubscriptionSkuDetails>?)> QueryPurchasesAndSkuDetails_NullIfFailed_Impl(string[] skusToQueryDetails)
			{
				(OrdinalIgnoreCaseStringSet?, ICollection<SubscriptionSkuDetails>?) result = default;

				using (var billingClient = await GetClient_NoThrow())
				{
					if (billingClient != null)
					{
						try
						{
							var queryPurchasesParams = QueryPurchasesParams.NewBuilder().SetProductType(BillingClient.SkuType.Subs).Build();
							var purchaseResult = await billingClient.QueryPurchasesAsync(queryPurchasesParams);

							// A single purchase with null Skus discards the whole purchase set.
							if (purchaseResult.Result.ResponseCode != BillingResponseCode.Ok || purchaseResult.Purchases == null || purchaseResult.Purchases.Any(a => a.Skus == null))
							{
								Logger.LogEvent(nameof(BillingClientManager), ("QueryPurchases", $"ResponseCode: {purchaseResult.Result.ResponseCode} Count: {purchaseResult.Purchases?.Count}"));
							}
							else
							{
								// Every SKU of every returned purchase goes into one
								// case-insensitive set.
								var skus = new OrdinalIgnoreCaseStringSet(purchaseResult.Purchases.SelectMany(k => k.Skus!));
								Logger.LogEvent_Silence(nameof(BillingClientManager), ("QueryPurchases", $"ResponseCode: {purchaseResult.Result.ResponseCode} Count: {purchaseResult.Purchases?.Count} AutoRenew: {string.Join(',', skus)}"));
								result.Item1 = skus;
							}

							// An empty array skips the details query, so Item2 stays null.
							if (skusToQueryDetails.Length > 0)
							{
								var skuDetailsParams = SkuDetailsParams.NewBuilder().SetSkusList(skusToQueryDetails).SetType(BillingClient.SkuType.Subs).Build();

								// Set before QuerySkuDetails because OnSkuDetailsResponse
								// completes it through this listener.
								skuDetailsTcs = new TaskCompletionSource<Dictionary<string, SubscriptionSkuDetails>?>();
								billingClient.QuerySkuDetails(skuDetailsParams, this);
								var detailsDic = await skuDetailsTcs.Task;

								if (detailsDic != null)
								{
									result.Item2 = new List<SubscriptionSkuDetails>();
									foreach (var sku in skusToQueryDetails)
									{
										if (detailsDic.TryGetValue(sku, out var scopedItem))
										{
											result.Item2.Add(scopedItem);
										}
									}
								}
							}
						}
						catch (Exception e)
						{
							Logger.LogEvent(nameof(BillingClientManager), ("QueryPurchases", "Exception: " + e.Message));
						}
						finally
						{
							billingClient.EndConnection();
							// Clearing the field makes a late OnSkuDetailsResponse have no effect.
							this.skuDetailsTcs?.TrySetResult(null);
							this.skuDetailsTcs = null;
						}

						// Returned even after an exception part way, with whichever items were
						// already set.
						return result;
					}
				}

				return result;
			}

			/// <summary>
			/// Uses this instance both as the purchases listener and as the connection listener. It
			/// returns a connected client only when setup reported Ok, and from then on the caller
			/// owns that client.
			/// </summary>
			private async Task<BillingClient?> GetClient_NoThrow()
			{
				BillingClient? client = null;
				try
				{
					client = BillingClient.NewBuilder(App.Instance.AppContext).SetListener(this).EnablePendingPurchases().Build();
					serviceConnectedTcs = new TaskCompletionSource<bool>();
					client.StartConnection(this);
					if (await serviceConnectedTcs.Task)
					{
						var result = client;
						// Nulling the local keeps the finally block from ending and disposing the
						// client being returned.
						client = null;
						return result;
					}
				}
				catch (Exception e)
				{
					Logger.LogEvent(nameof(BillingClientManager), (nameof(BillingClient.StartConnection), "Exception: " + e.Message));
				}
				finally
				{
					serviceConnectedTcs?.TrySetResult(false);
					serviceConnectedTcs = null;
					// The client is still non-null here only on the failure paths, so only an
					// unusable client is ended and disposed.
					client?.EndConnection();
					client?.Dispose();
				}

				return null;
			}
		}
	}
}
