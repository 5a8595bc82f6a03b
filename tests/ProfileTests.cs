/*
 * UI tests of a logged-in user's profile: the reserves list, personal data and password, and
 * favourite pharmacies. Each test first runs the shared login steps and then reads app.Screen,
 * which holds the screen left by the latest Run. Data written here, such as a new name, password
 * or favourite, is read back later in the same session. Some of those reads come after logging out
 * or going offline, so the steps depend on their order.
 */
using Xunit;

namespace Velrevel.Tests
{
    /// <summary>Jobs 12 and 13: the profile of a logged-in user, and the favourite pharmacies.</summary>
    public class ProfileTests
    {
        [Fact]
        public void ReservesShowTheLastEndedOnesAndShowAllListsTheWholeHistory()
        {
            using (var app = new AppSession())
            {
                app.Run(AccountTests.LogIn);
                // The profile lists the latest ended reserves with their number, status and total.
                Assert.Contains("reservelistitem_reserve_id TextView \"Бронь № 100-001\"", app.Screen);
                Assert.Contains("reservelistitem_reserve_status_text TextView \"Выкуплен\"", app.Screen);
                Assert.Contains("reservelistitem_reserve_price TextView \"19.00 грн\"", app.Screen);
                // Row 3, after three reserves, is the show-all row; an older reserve stays hidden
                // until it is tapped.
                Assert.Contains("row 3:\n      TextView \"Показать все\"", app.Screen.Replace("\r", ""));
                Assert.DoesNotContain("099-997", app.Screen);

                // Tapping it lists the whole history, older numbers included, and the show-all row
                // goes away.
                app.Run("row reservesRecyclerView 3");
                Assert.Contains("Бронь № 099-998", app.Screen);
                Assert.Contains("Бронь № 099-997", app.Screen);
                Assert.DoesNotContain("Показать все", app.Screen);
            }
        }

        [Fact]
        public void PersonalDataMasksThePhoneAndSavesTheNameThenThePasswordChanges()
        {
            using (var app = new AppSession())
            {
                app.Run(AccountTests.LogIn);
                app.Run("click personalDataButton");
                // The stored phone appears already formatted.
                Assert.Contains("user_phone_p EditText \"+380501234567\"", app.Screen);
                // The backend out of reach: the save says so and leaves the screen usable.
                app.BackendReachable(false);
                app.Run("type user_name_p Иван Сидоренко", "click save_button");
                Assert.Contains("message: Нет подключения к интернету", app.Screen);
                // The failure must neither crash the app nor leave the progress bar spinning.
                Assert.DoesNotContain("crash:", app.Screen);
                Assert.DoesNotContain("mprogressbar", app.Screen);
                app.BackendReachable(true);
                // After the message is dismissed, typed digits are reformatted: from "38 (067)
                // 111-22-33 44" the brackets, dashes and spaces are dropped, and so are the digits
                // after the twelfth, giving +380671112233.
                app.Run("dialog positive", "type user_phone_p 38 (067) 111-22-33 44");
                Assert.Contains("user_phone_p EditText \"+380671112233\"", app.Screen);

                // A successful save returns to the profile with a toast and shows the new name.
                app.Run("type user_name_p Иван Сидоренко", "click save_button");
                Assert.Contains("activity: UserProfileActivity", app.Screen);
                Assert.Contains("toast: Сохранено", app.Screen);
                Assert.Contains("userNameText TextView \"Иван Сидоренко\"", app.Screen);
                // Reopening shows that the phone was saved in its reformatted form.
                app.Run("click personalDataButton");
                Assert.Contains("user_phone_p EditText \"+380671112233\"", app.Screen);

                // A wrong current password is refused with a snackbar and the screen stays open;
                // retyping only the old password then succeeds, since the new-password fields keep
                // their text.
                app.Run("click resetpass_b", "type editTextOldPassword wrong", "type editTextNewPassword newpass1", "type editTextRepeatPassword newpass1", "click buttonSave");
                Assert.Contains("snackbar: Неверный текущий пароль", app.Screen);
                app.Run("type editTextOldPassword qwerty123", "click buttonSave");
                Assert.Contains("activity: PersonalDataActivity", app.Screen);
                Assert.Contains("toast: Пароль изменён", app.Screen);

                // After logging out, the old password no longer works and the new one does.
                app.Run("back", "click logOutButton", "click logInButton", "type emailEditText ivan@example.com", "type password qwerty123", "click logInButton");
                Assert.Contains("snackbar: Неверный e-mail или пароль", app.Screen);
                app.Run("type password newpass1", "click logInButton");
                Assert.Contains("userNameText TextView \"Иван Сидоренко\"", app.Screen);
            }
        }

        [Fact]
        public void FavouritePharmacyIsListedOnlineAndFromTheSavedListOffline()
        {
            using (var app = new AppSession())
            {
                app.Run(AccountTests.LogIn);
                // Through the pharmacies list for the first suggestion, row 2 (the first pharmacy)
                // is made a favourite before the profile's favourites are opened.
                app.Run("back", "location 50.45 30.52", "type searchEditText нур", "wait 1500", "row typeAheadRecyclerView 0", "click PharmaciesButton",
                    "click changeFragment_Map", "row fragmentPharmaciesListRecyclerView 2", "click pharmacyFavoriteButton", "back",
                    "menu profileBut", "click favoritePharmaciesButton");
                Assert.Contains("activity: FavoritePharmaciesActivity", app.Screen);
                Assert.Contains("TextPharmacyName TextView \"Аптека «Круглосуточная»\"", app.Screen);

                // Offline, the list comes from the saved copy and a message says so.
                app.Run("back", "offline", "click favoritePharmaciesButton");
                Assert.Contains("TextPharmacyName TextView \"Аптека «Круглосуточная»\"", app.Screen);
                Assert.Contains("message: Нет подключения к интернету. Показан сохранённый список", app.Screen);

                // Back online, removing the favourite and confirming clears it, and reopening the
                // list shows the removal held.
                app.Run("dialog positive", "back", "online", "click favoritePharmaciesButton", "row favoritePharmaciesRecyclerView 0 ButtonSaved", "dialog positive");
                Assert.DoesNotContain("Круглосуточная", app.Screen);
                app.Run("back", "click favoritePharmaciesButton");
                Assert.DoesNotContain("Круглосуточная", app.Screen);
            }
        }
    }
}
