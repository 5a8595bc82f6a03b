/*
 * Drives the cart through device commands and checks each step against the screen text and the
 * count on cartBut. Items are bought from a pharmacy's stock list, then changed and removed in the
 * cart, and finally reserved. The cart keeps one page per pharmacy. Reserving needs a login, and a
 * quantity above the pharmacy's stock comes back lowered by the server.
 */
using Xunit;

namespace Velrevel.Tests
{
    // Job 10: the cart, from buying at a pharmacy to the reserve the pharmacy takes.
    public class CartTests
    {
        /// <summary>
        /// Targets the second purchasesRecyclerView row, and the trailing space lets a child view
        /// name follow.
        /// </summary>
        const string Row = "row purchasesRecyclerView 1 ";

        // The info screen of the n-th pharmacy near Майдан Независимости holding "нур" (2 = «Круглосуточная», 4 = «Печерская»).
        static string OpenPharmacy(AppSession app, int n) =>
            app.Run("location 50.45 30.52", "type searchEditText нур", "wait 1500", "row typeAheadRecyclerView 1 wide_button",
                "click changeFragment_Map", "row fragmentPharmaciesListRecyclerView " + n);

        /// <summary>
        /// Only fills and submits the form, so the caller must already be on LogInActivity.
        /// </summary>
        static string LogIn(AppSession app) =>
            app.Run("type emailEditText ivan@example.com", "type password qwerty123", "click logInButton");

        [Fact]
        public void BuyChangeRemoveAndReserve_ThenTheReserveIsInTheProfile()
        {
            using (var app = new AppSession())
            {
                OpenPharmacy(app, 2);
                // Each click on the stock row adds one, so two clicks give 2.
                Assert.Contains("cartBut \"Корзина 2\"", app.Run("row restsRecyclerView 0", "row restsRecyclerView 0"));
                // «Печерская» reserves one at most.
                var screen = app.Run("back", "row fragmentPharmaciesListRecyclerView 4", "row restsRecyclerView 0", "row restsRecyclerView 0");
                Assert.Contains("pharmacyName TextView \"Аптека «Печерская»\"", screen);
                // Two clicks at «Печерская» add only one, so the count is 2 + 1 = 3.
                Assert.Contains("cartBut \"Корзина 3\"", screen);

                screen = app.Run("menu cartBut");
                Assert.Contains("page 0: Аптека «Круглосуточная» (current)", screen);
                Assert.Contains("page 1: Аптека «Печерская»", screen);
                Assert.Contains("purchaseslistitem_purchase_quantity TextView \"2\"", screen);
                screen = app.Run(Row + "purchaseslistitem_purchase_plusbutton");
                Assert.Contains("purchaseslistitem_purchase_quantity TextView \"3\"", screen);
                // The badge counts all pages: 3 here plus 1 at «Печерская» makes 4.
                Assert.Contains("cartBut \"Корзина 4\"", screen);
                // Three minus clicks from 3 stop at 1, not 0.
                Assert.Contains("purchaseslistitem_purchase_quantity TextView \"1\"", app.Run(Row + "purchaseslistitem_purchase_minusbutton", Row + "purchaseslistitem_purchase_minusbutton", Row + "purchaseslistitem_purchase_minusbutton"));

                // The reserve left empty goes, with its page.
                screen = app.Run(Row + "remove_button");
                Assert.Contains("page 0: Аптека «Печерская» (current)", screen);
                Assert.DoesNotContain("Круглосуточная", screen);
                Assert.Contains("cartBut \"Корзина 1\"", screen);
                // Plus leaves «Печерская» at 1, its most.
                Assert.Contains("purchaseslistitem_purchase_quantity TextView \"1\"", app.Run(Row + "purchaseslistitem_purchase_plusbutton"));

                // Reserving while logged out opens the log-in form, and going back after logging
                // in returns to the cart.
                Assert.Contains("activity: LogInActivity", app.Run("click reserveButton"));
                Assert.Contains("activity: UserProfileActivity", LogIn(app));
                screen = app.Run("back", "click reserveButton");
                Assert.Contains("message: Бронь оформлена. Код брони: 100002", screen);
                Assert.Contains("emptyListView TextView \"Корзина пуста\"", screen);
                Assert.Contains("cartBut \"Корзина\"", screen);
                // The positive button sends the message on as an intent, with the message as its
                // TEXT extra.
                Assert.Contains("android.intent.extra.TEXT=Бронь оформлена. Код брони: 100002", app.Run("dialog positive"));

                screen = app.Run("menu profileBut");
                // The profile shows the code 100002 with a hyphen, as 100-002.
                Assert.Contains("reservelistitem_reserve_id TextView \"Бронь № 100-002\"", screen);
                Assert.Contains("pharmacy_name TextView \"Аптека «Печерская»\"", screen);
            }
        }

        [Fact]
        public void AQuantityAboveWhatThePharmacyHoldsComesBackLowered()
        {
            using (var app = new AppSession())
            {
                // Logging in first means reserveButton reserves at once.
                app.Run("menu profileBut", "click logInButton");
                Assert.Contains("activity: UserProfileActivity", LogIn(app));
                app.Run("back");
                // «Круглосуточная» holds 5: two are reserved, then four more asked for.
                OpenPharmacy(app, 2);
                // The negative button closes the message without sending it on, and back returns
                // to the pharmacy.
                var screen = app.Run("row restsRecyclerView 0", "row restsRecyclerView 0", "menu cartBut", "click reserveButton", "dialog negative", "back");
                for (int i = 0; i < 4; i++)
                    screen = app.Run("row restsRecyclerView 0");
                Assert.Contains("cartBut \"Корзина 4\"", screen);

                screen = app.Run("menu cartBut", "click reserveButton");
                Assert.Contains("message: Аптека может выдать не всё: проверьте количество и цену и отправьте снова", screen);
                // Five held less two reserved leaves 3, so the 4 asked for comes back as 3 and the
                // badge follows.
                Assert.Contains("purchaseslistitem_purchase_quantity TextView \"3\"", screen);
                Assert.Contains("cartBut \"Корзина 3\"", screen);
                // The lowered quantity is now the most, and the pharmacy takes it.
                screen = app.Run("dialog positive", Row + "purchaseslistitem_purchase_plusbutton");
                Assert.Contains("purchaseslistitem_purchase_quantity TextView \"3\"", screen);
                // This session's first reserve took 100002, so this one gets 100003.
                Assert.Contains("Код брони: 100003", app.Run("click reserveButton"));
            }
        }
    }
}
