/*
 * End-to-end tests of journey planning, recent searches and saved itineraries, run by sending text
 * commands to a Phone and checking the text dumps it returns. Each test runs a single command list
 * in order, and every "screen" command adds one dump. ScreenParts.Of splits the output so that
 * s[i] is the dump from the i-th "screen" command. The private regex helpers at the end pull
 * result rows, leg icons and itinerary leg lines out of a dump so that they can be compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ZenviLin.Tests
{
    public class TripTests
    {
        /// <summary>
        /// The full label that the "shard" search puts on the start or finish field, used when
        /// matching both fields before and after a swap.
        /// </summary>
        const string Shard = "The Shard, 32 London Bridge Street, London SE1 9SG";
        /// <summary>
        /// Formatted as yyyy-MM-dd to feed "set datepicker", so the arrive and leave labels read
        /// "tomorrow".
        /// </summary>
        static readonly string Tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");

        /// <summary>
        /// Switches to tab 2, takes search row 1 for "shard" as the start, then takes row 1 for
        /// "bank underground" as the finish; tests append their own commands after this.
        /// </summary>
        static readonly string[] ShardToBank = {
            "tab 2", "tap btnPlanTripStart", "type action_search shard", "tap tblView 1",
            "tap btnPlanTripFinish", "type action_search bank underground", "tap tblView 1" };

        [Fact]
        public void PlanTrip_SearchSwapDateOptions_ResultsOrSorry()
        {
            using (var phone = new Phone()) {
                // Four dumps: after arrive-by tomorrow 09:30, after the swap, after turning off
                // train, subway and tram, and after the finish is changed to a new place.
                string[] s = ScreenParts.Of(phone.Run(ShardToBank.Concat(new[] {
                    "tap btnDate", "tap btnArrive", "set datepicker " + Tomorrow, "set timepicker 09:30", "dialog ok", "screen",
                    "tap btnSwap", "screen",
                    "tap btnOptions", "check switch_train off", "check switch_subway off", "check switch_tram off", "dialog ok", "screen",
                    "tap btnPlanTripFinish", "type action_search piccadilly gardens", "tap tblView 1", "screen" }).ToArray()));

                Assert.Contains("lblPlanTripStart [TextView] \"" + Shard + "\"", s[0]);
                Assert.Contains("lblPlanTripFinish [TextView] \"Bank Underground Station\"", s[0]);
                Assert.Contains("lblPlanTripDate [TextView] \"arrive tomorrow - 09:30\"", s[0]);
                // Results returns only lines in the result-row shape, so an error message or a
                // heading never counts as a row.
                List<Match> rows = Results(s[0]);
                Assert.NotEmpty(rows);
                // Group 1 is the finish time, and an ordinal compare of zero-padded 24-hour
                // "HH:mm" strings orders them like times (for example "09:15" comes before
                // "09:30"), so every arrival must be by 09:30.
                Assert.All(rows, r => Assert.True(string.CompareOrdinal(r.Groups[1].Value, "09:30") <= 0, r.Value));
                // Before the options are narrowed, at least one row must use a mode other than
                // bus, otherwise the later bus-only check would prove nothing.
                Assert.Contains(rows, r => Icons(r).Any(i => i != "bus"));

                Assert.Contains("lblPlanTripStart [TextView] \"Bank Underground Station\"", s[1]);
                Assert.Contains("lblPlanTripFinish [TextView] \"" + Shard + "\"", s[1]);
                Assert.NotEmpty(Results(s[1]));

                rows = Results(s[2]);
                Assert.NotEmpty(rows);
                // The row regex needs at least one icon, so a Distinct set equal to exactly
                // {"bus"} means every leg in every row is a bus.
                Assert.All(rows, r => Assert.Equal(new[] { "bus" }, Icons(r).Distinct()));

                // With only buses allowed and the new destination, the expected outcome is the
                // sorry label and no rows at all.
                Assert.Contains("lblPlanTripError [TextView] \"Sorry, we couldn't find any journeys that match\"", s[3]);
                Assert.Empty(Results(s[3]));
            }
        }

        [Fact]
        public void PlanTrip_SwapWithOneSideEmpty_AndTheLeaveArriveLabel()
        {
            using (var phone = new Phone()) {
                // Five dumps: swap with only the start set, swap back, set arrive-by, switch to
                // leave, then arrive followed by cancel, then reopen and OK.
                string[] s = ScreenParts.Of(phone.Run(
                    "tab 2", "tap btnPlanTripStart", "type action_search shard", "tap tblView 1", "tap btnSwap", "screen",
                    "tap btnSwap", "screen",
                    "tap btnDate", "tap btnArrive", "set datepicker " + Tomorrow, "set timepicker 09:30", "dialog ok", "screen",
                    "tap btnDate", "tap btnLeave", "dialog ok", "screen",
                    "tap btnDate", "tap btnArrive", "dialog cancel", "tap btnDate", "dialog ok", "screen"));

                // Swapping moves the empty side too, so the start field falls back to its
                // placeholder.
                Assert.Contains("lblPlanTripStart [TextView] \"Tap to enter start location\"", s[0]);
                Assert.Contains("lblPlanTripFinish [TextView] \"" + Shard + "\"", s[0]);
                Assert.Contains("lblPlanTripStart [TextView] \"" + Shard + "\"", s[1]);
                Assert.Contains("lblPlanTripFinish [TextView] \"Tap to enter destination\"", s[1]);
                // No time has been picked yet, so only the "leave today - " prefix is fixed and
                // the clock part varies.
                Assert.Contains("lblPlanTripDate [TextView] \"leave today - ", s[1]);
                Assert.Contains("lblPlanTripDate [TextView] \"arrive tomorrow - 09:30\"", s[2]);
                // Tapping Leave and pressing OK keeps the chosen date and time and changes only
                // the direction.
                Assert.Contains("lblPlanTripDate [TextView] \"leave tomorrow - 09:30\"", s[3]);
                // A cancelled choice is not kept for the next time the dialog opens.
                Assert.Contains("lblPlanTripDate [TextView] \"leave tomorrow - 09:30\"", s[4]);
            }
        }

        [Fact]
        public void RecentSearches_KeepTheLatest20_WithoutRepeats()
        {
            // 13 rail stations, the first of them again, then 8 tram stops: 21 different choices.
            var commands = new List<string> { "tab 2" };
            // One pick is three commands: open the start field, type the query, then tap the given
            // result row.
            void Choose(string query, int row) => commands.AddRange(new[] { "tap btnPlanTripStart", "type action_search " + query, "tap tblView " + row });
            for (int i = 1; i <= 13; i++) {
                Choose("rail station", i);
            }
            // Row 1 is already in the list, so picking it again moves it to the top instead of
            // adding a second entry.
            Choose("rail station", 1);
            for (int i = 1; i <= 8; i++) {
                Choose("tram stop", i);
            }
            // Opening the start field again shows the recent list without picking anything.
            commands.AddRange(new[] { "tap btnPlanTripStart", "screen" });

            using (var phone = new Phone()) {
                // The list runs newest first: 8 tram stops, rail row 1, then rail rows 13 down to
                // 3. That is 20 entries, so rail row 2 is the one dropped.
                string screen = ScreenParts.Of(phone.Run(commands.ToArray()))[0];
                Assert.Contains("[0] RECENT SEARCHES", screen);
                // Index [0] is the section heading, so [1] holds the most recent pick, which is
                // tram row 8.
                Assert.Contains("[1] (manchestermetro) | Shudehill Tram Stop", screen);
                Assert.Contains("[20] (train) | Charlton Rail Station", screen);
                Assert.DoesNotContain("[21]", screen);
                // Catford Bridge is the dropped entry, shown by its absence here while [20] is
                // still present.
                Assert.DoesNotContain("Catford Bridge", screen);
            }
        }

        [Fact]
        public void Itinerary_OpenedFromAResult_SavedReopenedAndDeleted()
        {
            using (var phone = new Phone()) {
                string[] s = ScreenParts.Of(phone.Run(ShardToBank.Concat(new[] {
                    "tap tblPlanTripResults 0", "menu action_save_trip", "screen", "menu home", "tab 1", "screen",
                    "tap tblSavedJourneys 0", "screen", "back", "tap btnEditSavedStops 0", "popup save_stops_btn_delete", "screen" }).ToArray()));

                // Dump 0 is taken right after saving from the itinerary opened from the first
                // result, so the save snackbar is still shown.
                Assert.Contains("TripItineraryActivity \"Trip itinerary\"", s[0]);
                Assert.Contains("From " + Shard + " at ", s[0]);
                Assert.Contains("| To Bank Underground Station at ", s[0]);
                Assert.Contains("snackbar: This trip has been added to the Saved screen", s[0]);

                Assert.Contains("\"Saved journeys\"", s[1]);
                // Inside quotes the dump writes the name's line break as a literal \n. The real
                // newline and the indentation that follow belong to the next view, saved_lines.
                Assert.Contains("saved_name [TextView] \"" + Shard + " to\\nBank Underground Station\"\n"
                    + "              saved_lines [TextView] \"today - ", s[1]);

                // The saved trip must reopen with the same leg lines as the itinerary it was saved
                // from.
                Assert.Equal(Legs(s[0]), Legs(s[2]));
                Assert.Contains("snackbar: This trip has been removed from the Saved screen", s[3]);
                // Once the only saved trip is deleted, the "Saved journeys" section no longer
                // appears.
                Assert.DoesNotContain("Saved journeys", s[3]);
            }
        }

        // Result rows (times, duration, leg icons, walking minutes), with the finish time.
        static List<Match> Results(string screen)
        {
            // Each row must end in a newline, and group 1 captures the time that follows " - ".
            return Regex.Matches(screen, @"\[\d+\] \d\d:\d\d \|  - (\d\d:\d\d) \| \d+ \| min \| \(\w+\).* \| \d+ min\n").ToList();
        }

        static IEnumerable<string> Icons(Match row)
        {
            // Returns the word inside every parenthesised token in the row, in order, duplicates
            // included.
            return Regex.Matches(row.Value, @"\((\w+)\)").Select(m => m.Groups[1].Value);
        }

        static string[] Legs(string screen)
        {
            // Leg lines are picked out by the " | From " marker and kept in order, so two dumps
            // can be compared as arrays.
            return screen.Split('\n').Where(l => l.Contains(" | From ")).ToArray();
        }
    }
}
