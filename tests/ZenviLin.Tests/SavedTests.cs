/*
 * Checks saved stops and stop alarms. ScreenParts.Of fails the test on any "error:" and then keeps
 * just the text of each screen dump. The favourites test saves a stop from each kind of board,
 * with a different menu id on each. It then reorders, deletes and plans from the saved list, and
 * finally unsaves a stop from its own board. The alarm test moves a GPS fix onto and away from a
 * stop to check when the notification fires.
 */
using System.Linq;
using Xunit;

namespace ZenviLin.Tests
{
    // What each `screen` printed, in order; the device's output must hold no error.
    static class ScreenParts
    {
        public static string[] Of(string output)
        {
            Assert.DoesNotContain("error:", output);
            // Each part is cut at the next "\n> " echo, so the command that follows the dump drops
            // out.
            return output.Split("> screen").Skip(1).Select(p => p.Split("\n> ")[0]).ToArray();
        }
    }

    public class SavedTests
    {
        [Fact]
        public void FavouriteStops_SavedFromEachBoard_ListedMovedDeletedAndPlanned()
        {
            using (var phone = new Phone()) {
                string[] s = ScreenParts.Of(phone.Run(
                    "marker London Bridge Station", "menu menu_item_favourite", "screen", "back",
                    "marker London Bridge Rail Station", "menu action_fav", "back",
                    "marker London Bridge Underground Station", "menu action_favourite", "back",
                    "tab 1", "screen",
                    "tap btnEditSavedStops 2", "popup save_stops_btn_top", "screen",
                    "tap btnEditSavedStops 1", "popup save_stops_btn_delete", "screen",
                    "tap btnEditSavedStops 1", "popup btnPlanJourneyStart", "tab 1",
                    "tap btnEditSavedStops 0", "popup btnPlanJourneyFinish", "screen",
                    "tab 1", "tap tblSavedStops 0", "menu action_favourite_filled", "screen", "back", "screen"));

                Assert.Contains("snackbar: London Bridge Station has been added to the Saved screen", s[0]);
                Assert.Contains("menu: menu_item_unfavourite \"Remove from saved\"", s[0]);

                string[] saved = { "\"London Bridge Station\"", "\"London Bridge Rail Station\"", "\"London Bridge Underground Station\"" };
                Assert.Equal(saved, Names(s[1]));
                // Moving row 2 to the top gives underground, bus, rail. Deleting row 1 then leaves
                // underground, rail.
                Assert.Equal(new[] { saved[2], saved[0], saved[1] }, Names(s[2]));
                Assert.Equal(new[] { saved[2], saved[1] }, Names(s[3]));

                Assert.Contains("*Plan trip", s[4]);
                // Row 1 (rail) becomes the start and row 0 (underground) the finish.
                Assert.Contains("lblPlanTripStart [TextView] \"London Bridge Rail Station\"", s[4]);
                Assert.Contains("lblPlanTripFinish [TextView] \"London Bridge Underground Station\"", s[4]);

                Assert.Contains("MetroDepartureBoardActivity", s[5]);
                Assert.Contains("snackbar: London Bridge Underground Station has been removed from the Saved screen", s[5]);
                Assert.Contains("menu: action_favourite \"Save stop\"", s[5]);
                // Unsaving from the underground board leaves only the rail station.
                Assert.Equal(new[] { saved[1] }, Names(s[6]));
            }
        }

        [Fact]
        public void StopAlarm_GoesOffAtTheStop_UntilCancelledOnTheBoardOrTheSavedTab()
        {
            // atStop is close to Hay's Galleria, and away is far from it.
            const string atStop = "gps 51.50475 -0.08380", away = "gps 51.52 -0.10";
            using (var phone = new Phone()) {
                string[] s = ScreenParts.Of(phone.Run(
                    "marker Hay's Galleria", "menu menu_item_alarm", "menu menu_item_stop_alarm", atStop, away,
                    "menu menu_item_alarm", "screen", "back", "tab 1", "screen",
                    atStop, "screen", away, "tap btnEditSavedStops 0", "popup save_stops_btn_delete", atStop, "screen"));

                Assert.Contains("snackbar: Alarm removed", s[0]);
                Assert.Contains("snackbar: Alarm set: we'll tell you when you are near Hay's Galleria", s[0]);
                Assert.Contains("menu_item_stop_alarm \"Cancel stop alarm\"", s[0]);
                // The alarm was cancelled before the fix reached the stop, so nothing fired.
                Assert.DoesNotContain("notification:", s[0]);

                Assert.Contains("\"Stop alarms\"", s[1]);
                Assert.Contains("saved_name [TextView] \"Hay's Galleria\"", s[1]);
                Assert.DoesNotContain("No saved stops yet", s[1]);
                Assert.Contains("notification: Stop alarm: You are nearly at Hay's Galleria", s[2]);

                Assert.Contains("snackbar: Alarm removed", s[3]);
                Assert.DoesNotContain("Hay's Galleria", s[3]);
                // After the alarm row is deleted, reaching the stop again raises no notification.
                Assert.DoesNotContain("notification:", s[3]);
            }
        }

        /// <summary>
        /// Keeps each saved name with its quotes.
        /// </summary>
        static string[] Names(string screen)
        {
            return screen.Split('\n').Where(l => l.Contains("saved_name [TextView]"))
                .Select(l => l.Substring(l.IndexOf('"'))).ToArray();
        }
    }
}
