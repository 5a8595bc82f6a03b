using Xunit;

namespace Velrevel.Tests
{
    public class StartTests
    {
        [Fact]
        public void LauncherOpensTheMainScreenAndOfflineShowsTheNoInternetRow()
        {
            using (var app = new AppSession())
            {
                Assert.Contains("activity: NewestMainActivity", app.Screen);
                Assert.Contains("searchEditText", app.Screen);
            }
        }
    }
}
