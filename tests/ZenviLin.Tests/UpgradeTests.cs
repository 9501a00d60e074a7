/*
 * Tests the premium-upgrade prompts and the screen-view analytics. The Phone-based tests show that
 * each upgrade entry point opens its own dialog and that a purchase attempt ends with a toast
 * rather than completing. PremiumTests boots Program inside the test process with a purchase
 * recorded beforehand, then checks that no upgrade button is drawn.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.InAppBilling;
using Xunit;

namespace ZenviLin.Tests
{
    public class UpgradeTests
    {
        [Fact]
        public void UpgradeButtons_OpenTheDialog_AndThePurchaseDoesNotComplete()
        {
            using (var phone = new Phone()) {
                // Dumps: the plan-trip upgrade dialog, the screen after pressing Upgrade, the bus
                // board's dialog, and the rail board after cancel and back.
                string[] s = ScreenParts.Of(phone.Run(
                    "tab 2", "tap btnUpgrade", "screen", "dialog ok", "screen",
                    "tab 0", "marker London Bridge Station", "tap btn_upgrade", "screen", "dialog cancel", "back",
                    "marker London Bridge Rail Station", "tap btnUpgrade", "screen"));

                Assert.Contains("dialog \"Get more journey options\": Upgrade to premium", s[0]);
                Assert.Contains("buttons: ok \"Upgrade\" | cancel \"Not now\"", s[0]);
                // The purchase attempt ends in this toast, the dialog closes, and the upgrade
                // button stays on screen.
                Assert.Contains("toast: The purchase did not complete", s[1]);
                Assert.DoesNotContain("dialog \"", s[1]);
                Assert.Contains("btnUpgrade [RelativeLayout]", s[1]);
                Assert.Contains("BusDepartureBoardActivity", s[2]);
                Assert.Contains("dialog \"Get real-time info\"", s[2]);
                Assert.Contains("RailDepartureBoardActivity", s[3]);
                Assert.Contains("dialog \"Get predictive platforms\"", s[3]);
            }
        }

        [Fact]
        public void ScreenViews_ReachAnalytics()
        {
            using (var phone = new Phone()) {
                // Each dump should carry the analytics line for the screen that was just shown.
                string[] s = ScreenParts.Of(phone.Run(
                    "screen", "tab 1", "screen", "tap fab_nearby", "screen", "back", "marker London Bridge Station", "screen"));

                Assert.Contains("analytics: screenview: Nearest", s[0]);
                Assert.Contains("analytics: screenview: Saved", s[1]);
                Assert.Contains("analytics: screenview: Search", s[2]);
                Assert.Contains("analytics: screenview: Bus departure board", s[3]);
            }
        }
    }

    // The only test that runs the app in this process: its statics (and the recorded purchase) live once per process.
    public class PremiumTests
    {
        [Fact]
        public async Task Premium_HidesTheUpgradeButtons()
        {
            // A fresh, uniquely named data folder, so that no state from earlier runs is picked
            // up.
            string data = Path.Combine(Path.GetTempPath(), "zenvilin-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("ZENVILIN_DATA", data);
            // Points requests at a loopback port obtained from Phone.FreePort.
            Global.RequestUrl = "http://127.0.0.1:" + Phone.FreePort() + "/";
            // Recorded before Program.Boot so that the app starts already holding premium.
            InAppBillingImplementation.RecordPurchaseForTest("premium");
            string main = null, bus = null, rail = null;
            // On a thread of its own, off the pool that the device waits to go quiet after each command.
            await Task.Factory.StartNew(() => {
                Program.Boot();
                Program.Execute("tab 2");
                main = Program.Execute("screen");
                Program.Execute("tab 0");
                Program.Execute("marker London Bridge Station");
                bus = Program.Execute("screen");
                Program.Execute("back");
                Program.Execute("marker London Bridge Rail Station");
                rail = Program.Execute("screen");
            }, TaskCreationOptions.LongRunning);
            // The folder is removed before the assertions run, so it is cleaned up even when an
            // assertion fails.
            if (Directory.Exists(data)) {
                Directory.Delete(data, true);
            }

            Assert.Contains("*Plan trip", main);
            // The same three screens that show upgrade buttons in the Phone test must show none of
            // them once premium is held.
            Assert.DoesNotContain("btnUpgrade", main);
            Assert.Contains("BusDepartureBoardActivity", bus);
            Assert.DoesNotContain("btn_upgrade", bus);
            Assert.Contains("RailDepartureBoardActivity", rail);
            Assert.DoesNotContain("btnUpgrade", rail);
        }
    }
}
