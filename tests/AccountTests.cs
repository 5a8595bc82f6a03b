/*
 * Drives the app through its account screens with device commands, each test in its own
 * AppSession, and checks the screen text after each step. One test logs in by e-mail, saves and
 * searches medicines while logged in and out, and checks that logging in again brings back the
 * account's data in place of the device's. The others cover Facebook and Google login, chosen by
 * environment variables, and the password reminder and sign-up.
 */
using Xunit;

namespace Velrevel.Tests
{
    /// <summary>Job 11: the account, from the profile menu button.</summary>
    public class AccountTests
    {
        /// <summary>
        /// Starts from the main screen: the first logInButton click opens the log-in form from the
        /// profile, and the second submits it.
        /// </summary>
        internal static readonly string[] LogIn = { "menu profileBut", "click logInButton", "type emailEditText ivan@example.com", "type password qwerty123", "click logInButton" };

        /// <summary>What the main screen shows below the search field: saved medicines and recent instructions.</summary>
        private static string MainList(string screen) => screen.Substring(screen.IndexOf("mainLayout"));

        [Fact]
        public void EmailLogInRefusesAMalformedAddressThenSyncsHistoryAndSavedGoods()
        {
            // A new session per test gives a fresh server and data folder, so the account holds
            // nothing from other tests.
            using (var app = new AppSession())
            {
                app.Run("menu profileBut", "click logInButton", "type emailEditText ivan@example", "type password qwerty123", "click logInButton");
                Assert.Contains("activity: LogInActivity", app.Screen);
                Assert.Contains("snackbar: Неверный формат e-mail", app.Screen);

                // Only the e-mail is typed again, so this relies on the password staying in its
                // field after the refusal.
                app.Run("type emailEditText ivan@example.com", "click logInButton");
                Assert.Contains("activity: UserProfileActivity", app.Screen);
                Assert.Contains("userNameText TextView \"Иван Петренко\"", app.Screen);

                // Logged in, the search and the saved medicine go to the account.
                app.Run("back", "type searchEditText нур", "wait 1500", "row typeAheadRecyclerView 0", "click SaveTheMedicineButton", "back");
                // Logged out, the device forgets the medicine and searches something else.
                app.Run("menu profileBut", "click logOutButton");
                Assert.Contains("logInButton Button", app.Screen);
                Assert.DoesNotContain("Иван Петренко", app.Screen);
                // An empty search text brings the main list back after the pause.
                app.Run("back", "row mainRecyclerView 1 remove_button", "type searchEditText цитр", "wait 1500", "row typeAheadRecyclerView 0",
                    "back", "type searchEditText ", "wait 1500");
                Assert.Contains("\"Цитрамон\"", app.Screen);
                // Only the text from mainLayout on is checked, and MainList throws if the screen
                // has no mainLayout.
                Assert.DoesNotContain("Нурофен", MainList(app.Screen));

                app.Run(LogIn);
                app.Run("back", "type searchEditText ", "wait 1500");
                // Logging in again shows the medicine saved to the account, and the one searched
                // while logged out is gone from the whole screen.
                Assert.Contains("\"Нурофен\"", MainList(app.Screen));
                Assert.Contains("medicine_name TextView \"Нурофен\"", app.Screen);
                Assert.DoesNotContain("Цитрамон", app.Screen);
            }
        }

        [Fact]
        public void FacebookAndGoogleLogInShowTheirAccounts()
        {
            // AppSession clears both account variables before setting these, so only this test's
            // values apply.
            using (var app = new AppSession("FACEBOOK_ACCOUNT=ivan@example.com", "GOOGLE_ACCOUNT=new.user@example.com"))
            {
                app.Run("menu profileBut", "click logInButton", "click logInFacebook");
                Assert.Contains("activity: UserProfileActivity", app.Screen);
                Assert.Contains("userNameText TextView \"Иван Петренко\"", app.Screen);
                // The test makes no reserve, so the fresh server already holds this one for that
                // address.
                Assert.Contains("Бронь № 100-001", app.Screen);

                app.Run("click logOutButton", "click logInButton", "click logInGoogle");
                Assert.Contains("activity: UserProfileActivity", app.Screen);
                Assert.Contains("userEmailText TextView \"new.user@example.com\"", app.Screen);
                // Nothing of the previous account remains after logging out and then in with
                // Google.
                Assert.DoesNotContain("Иван Петренко", app.Screen);
            }
        }

        [Fact]
        public void PasswordReminderAndSignUpAnswerAsTheServerDoes()
        {
            using (var app = new AppSession())
            {
                app.Run("menu profileBut", "click logInButton", "type emailEditText nobody@example.com", "click forgetPasswordTextView", "dialog positive");
                // An unknown address keeps the dialog open, with the error on its field.
                Assert.Contains("remindDialogWrapper TextInputLayout error \"Пользователь с таким e-mail не найден\"", app.Screen);
                app.Run("type emailEditText ivan@example.com", "dialog positive");
                Assert.DoesNotContain("dialog:", app.Screen);
                Assert.Contains("snackbar: Письмо отправлено", app.Screen);

                // The sign-up form keeps its password, so only the e-mail changes on the retry.
                app.Run("click signUpTextView", "type email ivan@example.com", "type pass secret12", "click SignUp");
                Assert.Contains("snackbar: Этот e-mail уже зарегистрирован", app.Screen);
                app.Run("type email olga@example.com", "click SignUp");
                Assert.Contains("activity: UserProfileActivity", app.Screen);
                Assert.Contains("userEmailText TextView \"olga@example.com\"", app.Screen);
            }
        }
    }
}
