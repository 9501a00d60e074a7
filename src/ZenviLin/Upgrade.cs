/*
 * Checks and buys the "premium" in-app product through the InAppBilling plugin. IsPremium blocks
 * until billing connects, lists purchases and disconnects. The dialog starts a purchase
 * asynchronously and reports only a failed purchase.
 */
using System.Linq;
using Android.App;
using Android.Widget;
using Plugin.InAppBilling;

namespace ZenviLin
{
    public static class Upgrade
    {
        public static bool IsPremium {
            get {
                IInAppBilling billing = CrossInAppBilling.Current;
                // Wait and Result block the calling thread until each billing step finishes.
                billing.ConnectAsync ().Wait ();
                // True only if some in-app purchase has ProductId "premium".
                bool premium = billing.GetPurchasesAsync (ItemType.InAppPurchase).Result.Any (p => p.ProductId == "premium");
                billing.DisconnectAsync ().Wait ();
                return premium;
            }
        }

        public static void ShowUpgradeDialog (Activity activity, string title)
        {
            AlertDialog.Builder alert = new AlertDialog.Builder (activity);
            alert.SetTitle (title);
            alert.SetMessage ("Upgrade to premium for real-time bus times, predictive rail platforms and more journey options.");
            alert.SetPositiveButton ("Upgrade", async (senderAlert, args) => {
                IInAppBilling billing = CrossInAppBilling.Current;
                await billing.ConnectAsync ();
                InAppBillingPurchase purchase = await billing.PurchaseAsync ("premium", ItemType.InAppPurchase);
                await billing.DisconnectAsync ();
                // A null purchase means it did not complete. The toast is sent to the UI thread,
                // since the code after the awaits may resume elsewhere. A completed purchase shows
                // nothing here.
                if (purchase == null) {
                    activity.RunOnUiThread (() => {
                        Toast.MakeText (activity, "The purchase did not complete", ToastLength.Long).Show ();
                    });
                }
            });
            alert.SetNegativeButton ("Not now", (senderAlert, args) => {
            });
            alert.Show ();
        }
    }
}
