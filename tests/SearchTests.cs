/*
 * Drives one app session through the search field with text commands and checks the screen text
 * each command returns. The first test walks through suggestions, the did-you-mean hint, the
 * results screen and the recent-search list in one session, so every step depends on the state the
 * step before it left. The second test checks that searching while offline shows a dialog and no
 * suggestions.
 */
using Xunit;

namespace Velrevel.Tests
{
    public class SearchTests
    {
        [Fact]
        public void SuggestionsDidYouMeanResultsAndRecentSearches()
        {
            using (var app = new AppSession())
            {
                var screen = app.RunUntil("аптеки с нур", "type searchEditText нур");
                Assert.Contains("medicine_name TextView \"Нурофен\"", screen);
                Assert.Contains("Ближайшие аптеки с нур", screen);

                Assert.Contains("Возможно, вы имели в виду Нурофен", app.RunUntil("аптеки с нурафен", "type searchEditText нурафен"));
                // In the type-ahead list, row 0 is the corrected name here, so opening it fills
                // the field with Нурофен and shows the results.
                screen = app.Run("row typeAheadRecyclerView 0");
                Assert.Contains("searchEditText EditText \"Нурофен\"", screen);
                Assert.Contains("Результаты поиска", screen);
                Assert.Contains("Искать в аптеках Нурофен", screen);

                screen = app.Run("type searchEditText цитр", "enter searchEditText");
                Assert.Contains("medicine_in_search_smg_view_text TextView \"Цитрамон\"", screen);
                Assert.Contains("MedicineName TextView \"Цитрамон\"", app.Run("row typeAheadRecyclerView 1"));

                // Back on the main screen the field is empty and the medicine leads the recent searches.
                screen = app.Run("back");
                // Carriage returns are removed so that the multi-line expected text matches the
                // screen dump whatever line endings it uses.
                Assert.Contains("row 0:\n      medicine_name TextView \"Цитрамон\"\n      remove_button", screen.Replace("\r", ""));
                // The row is removed first; typing and then clearing the field reloads the recent
                // list, which must no longer hold Цитрамон.
                screen = app.Run("row typeAheadRecyclerView 0 remove_button", "type searchEditText ц", "type searchEditText");
                Assert.DoesNotContain("Цитрамон", screen);
            }
        }

        [Fact]
        public void OfflineSearchSaysThereIsNoInternet()
        {
            using (var app = new AppSession())
            {
                var screen = app.Run("offline", "type searchEditText нур", "wait 1500", "enter searchEditText");
                Assert.DoesNotContain("Нурофен", screen);
                Assert.Contains("dialog:\n  message: Нет подключения к интернету", screen.Replace("\r", ""));
            }
        }
    }
}
