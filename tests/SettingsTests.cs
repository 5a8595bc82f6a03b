/*
 * Checks that settings changed from the profile alter what later screens show. Each test drives
 * one session through text commands and reads app.Screen afterwards. Settings open from the
 * profile menu and the settings button, and two backs return to the screen the test left. The
 * tests cover how many viewed instructions are kept, list versus map for pharmacies, map type,
 * automatic location, language and the share buttons.
 */
using Xunit;

namespace Velrevel.Tests
{
    /// <summary>Jobs 14 and 15: the settings and sharing the app, both from the profile.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Shared opening steps: set the device location, type part of a name, wait for suggestions
        /// and open the first one. The first test runs it twice.
        /// </summary>
        private static readonly string[] FindAnalgin = { "location 50.45 30.52", "type searchEditText анальг", "wait 1500", "row typeAheadRecyclerView 0" };

        [Fact]
        public void InstructionCountListViewAndMapTypeReachTheScreens()
        {
            using (var app = new AppSession())
            {
                app.Run(FindAnalgin);
                // Opening the instruction and then clearing the field brings back the main list,
                // and the recent-instructions header shows that the view was stored.
                app.Run("click InstructionButton", "back", "back", "type searchEditText ", "wait 1500");
                Assert.Contains("text TextView \"Недавно просмотренные\"", app.Screen);

                // With saveLastList set to 0, which should read as Не хранить, instructions viewed
                // afterwards must not be added.
                app.Run("menu profileBut", "click settingsButton", "pref saveLastList 0", "pref pharmacyViewSwitch false");
                Assert.Contains("pref saveLastList \"Хранить последних инструкций\" = Не хранить (Не хранить)", app.Screen);
                Assert.Contains("pref pharmacyViewSwitch \"Аптеки на карте\" = off (Список)", app.Screen);
                app.Run("back", "back", "type searchEditText вал", "wait 1500", "row typeAheadRecyclerView 0", "click InstructionButton", "back", "back",
                    "type searchEditText ", "wait 1500");
                // Only the text after mainRecyclerView is checked, so earlier mentions on the
                // screen don't count. Анальгин, viewed before the change, stays; Валидол, viewed
                // after it, is absent. If mainRecyclerView is missing, IndexOf returns -1 and
                // Substring throws, which fails the test.
                var saved = app.Screen.Substring(app.Screen.IndexOf("mainRecyclerView"));
                Assert.Contains("\"Анальгин\"", saved);
                Assert.DoesNotContain("Валидол", saved);

                // The list comes first now; the map type chosen meanwhile reaches the map behind it.
                app.Run(FindAnalgin);
                app.Run("click PharmaciesButton");
                Assert.Contains("fragmentPharmaciesListRecyclerView", app.Screen);
                Assert.DoesNotContain("map:", app.Screen);
                // The map type changes while the list is open; the fab then switches to the map,
                // which must come up hybrid.
                app.Run("menu profileBut", "click settingsButton", "pref mapTypeList MapTypeHybrid", "back", "back", "click fragmentPharmaciesListFab");
                Assert.Contains("activity: PharmaciesActivity", app.Screen);
                Assert.Matches("map: zoom [0-9.]+ hybrid", app.Screen);
            }
        }

        [Fact]
        public void TurningLocationAutoUpdateBackOnReturnsToTheDevicesTown()
        {
            using (var app = new AppSession())
            {
                // Picking a town by hand from the location suggestions (row 4 gives Чернигов) is
                // expected to leave automatic location off, as the settings assertion checks.
                app.Run("location 50.45 30.52", "type searchEditText нур", "wait 1500", "row typeAheadRecyclerView 0", "click PharmaciesButton", "click changeFragment_Map", "row fragmentPharmaciesListRecyclerView 0 action_layout", "row locationSuggestionsRecyclerView 4");
                Assert.Contains("detail TextView \"Чернигов\"", app.Screen);

                app.Run("menu profileBut", "click settingsButton");
                Assert.Contains("pref autoupdateLocationSwitch \"Определять местоположение автоматически\" = off (Выключено)", app.Screen);
                // Turning it back on and leaving settings returns to the pharmacies screen. The
                // wait lets the location update replace Чернигов with the device's town.
                app.Run("pref autoupdateLocationSwitch true", "back", "back", "wait 1000");
                Assert.Contains("activity: PharmaciesActivity", app.Screen);
                Assert.Contains("detail TextView \"Киев\"", app.Screen);

                // Off again, the town stays when the device moves to Chernihiv.
                app.Run("menu profileBut", "click settingsButton", "pref autoupdateLocationSwitch false");
                Assert.Contains("pref autoupdateLocationSwitch \"Определять местоположение автоматически\" = off (Выключено)", app.Screen);
                // The device location moves before the pharmacies are reopened; with auto-update
                // off, the town must stay Киев.
                app.Run("back", "back", "back", "location 51.49 31.29", "click PharmaciesButton", "click changeFragment_Map");
                Assert.Contains("detail TextView \"Киев\"", app.Screen);
            }
        }

        [Fact]
        public void LanguageAsksForARestartAndTheDataComesInUkrainian()
        {
            using (var app = new AppSession())
            {
                app.Run("menu profileBut", "click settingsButton", "pref langList uk_UA");
                Assert.Contains("pref langList \"Язык\" = Українська", app.Screen);
                app.Run("back");
                Assert.Contains("message: Перезапустите приложение, чтобы сменить язык", app.Screen);

                // Confirming the restart dialog and going back reaches the search field, and
                // suggestions now come in the Ukrainian spelling.
                app.Run("dialog positive", "back", "type searchEditText вал", "wait 1500");
                Assert.Contains("medicine_name TextView \"Валідол\"", app.Screen);
            }
        }

        [Fact]
        public void EachMessengerFallsBackToTheChooserAndTheLinkIsCopied()
        {
            using (var app = new AppSession())
            {
                // The full intent text, including the title and the message, must match for each
                // of the three buttons in the loop.
                const string chooser = "opened: android.intent.action.CHOOSER {android.intent.extra.TITLE=Поделиться через} [android.intent.action.SEND text/plain {android.intent.extra.TEXT=Найдите лекарства в аптеках рядом: https://play.google.com/store/apps/details?id=com.example.pharmacyfinder}]";
                app.Run("menu profileBut", "click shareButton");
                foreach (var messenger in new[] { "telegram", "viber", "ellipsis" })
                    Assert.Contains(chooser, app.Run("click " + messenger));
                // Unlike the others, this button opens a VIEW intent that carries the store link
                // as the u parameter.
                Assert.Contains("opened: android.intent.action.VIEW https://www.facebook.com/sharer/sharer.php?u=https://play.google.com/store/apps/details?id=com.example.pharmacyfinder", app.Run("click facebook"));
                Assert.Contains("toast: Ссылка скопирована", app.Run("click copy_link"));
            }
        }
    }
}
