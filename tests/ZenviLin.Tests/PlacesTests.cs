/*
 * Checks that the saved places outlast a restart. The Phone keeps its data folder across Run
 * calls, so places saved in the first run are read back in the second. The first run sets "Take me
 * home" through a place search, then adds a place named Gym at the Tower of London. The second run
 * lists the places, moves Gym to HMS Belfast, deletes the home place and plans a trip to Gym from
 * a GPS fix.
 */
using Xunit;

namespace ZenviLin.Tests
{
    public class PlacesTests
    {
        [Fact]
        public void MyPlaces_SetKeptAcrossARestart_ModifiedDeletedAndPlannedFrom()
        {
            using (var phone = new Phone()) {
                string[] first = ScreenParts.Of(phone.Run(
                    "tab 2", "tap tblPlaces 0", "screen",
                    "tap btnPlaceLocation", "type action_search borough market", "tap tblView 1", "menu action_save_place",
                    "tap tblPlaces 2", "type txtPlaceName Gym",
                    "tap btnPlaceLocation", "type action_search tower of london", "tap tblView 1", "menu action_save_place"));
                Assert.Contains("EditPlaceActivity \"Edit place\"", first[0]);
                // The first place's edit screen has no name field, since its name is fixed.
                Assert.DoesNotContain("txtPlaceName", first[0]);

                // This second Run starts the device afresh over the same data.
                string[] s = ScreenParts.Of(phone.Run(
                    "tab 2", "screen",
                    "tap btnEditSavedStops 1", "popup btnEditSavedPlacesModify", "screen",
                    "tap btnPlaceLocation", "type action_search hms belfast", "tap tblView 1", "menu action_save_place",
                    "tap btnEditSavedStops 0", "popup save_stops_btn_delete", "screen",
                    "gps 51.5050 -0.0865", "tap tblPlaces 2", "screen"));

                Assert.Contains("saved_name [TextView] \"Take me home\"\n"
                    + "              saved_lines [TextView] \"Borough Market, 8 Southwark Street, London SE1 1TL\"", s[0]);
                Assert.Contains("\"Take me to work - Set\"", s[0]);
                Assert.Contains("saved_name [TextView] \"Gym\"\n"
                    + "              saved_lines [TextView] \"Tower of London, London EC3N 4AB\"", s[0]);
                Assert.Contains("\"+ Add new place\"", s[0]);

                // Edit button 1 belongs to Gym, and "Modify" opens Gym's edit screen.
                Assert.Contains("txtPlaceName [EditText] \"Gym\"", s[1]);

                // Deleting with edit button 0 keeps the "Take me home" row but unsets it.
                Assert.Contains("\"Take me home - Set\"", s[2]);
                Assert.DoesNotContain("Borough Market", s[2]);
                Assert.Contains("saved_name [TextView] \"Gym\"\n"
                    + "              saved_lines [TextView] \"HMS Belfast, The Queen's Walk, London SE1 2JH\"", s[2]);

                // With a fix, tapping Gym plans from "My location" to it.
                Assert.Contains("lblPlanTripStart [TextView] \"My location\"", s[3]);
                Assert.Contains("lblPlanTripFinish [TextView] \"Gym\"", s[3]);
            }
        }
    }
}
