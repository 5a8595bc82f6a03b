/*
 * Checks that the launcher opens the main screen and that the no-internet row appears in the main
 * list only while offline, then leaves once back online.
 */
using Xunit;

namespace Velrevel.Tests
{
    public class StartTests
    {
        private const string NoInternet = "Нет подключения к интернету";

        [Fact]
        public void LauncherOpensTheMainScreenAndOfflineShowsTheNoInternetRow()
        {
            using (var app = new AppSession())
            {
                Assert.Contains("activity: NewestMainActivity", app.Screen);
                Assert.Contains("searchEditText", app.Screen);
                // The row shows above the saved medicines and recent instructions, so one instruction is viewed first.
                app.RunUntil("аптеки с цитр", "type searchEditText цитр");
                app.Run("row typeAheadRecyclerView 0", "click InstructionButton", "back", "back");
                Assert.DoesNotContain(NoInternet, app.Screen);
                // Offline, opening row 1 and coming back adds the no-internet row, and clicking
                // row 0 still shows it.
                Assert.Contains(NoInternet, app.Run("offline", "row mainRecyclerView 1", "back"));
                Assert.Contains(NoInternet, app.Run("row mainRecyclerView 0"));
                // Back online, row 0 opens normally and shows the viewed medicine.
                var screen = app.Run("online", "row mainRecyclerView 0");
                Assert.DoesNotContain(NoInternet, screen);
                Assert.Contains("\"Цитрамон\"", screen);
            }
        }
    }
}
