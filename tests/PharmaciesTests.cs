/*
 * UI tests of the pharmacy screens: the map and list for a search query or for a medicine, sorting
 * and filtering, the user's town and address, and one pharmacy's details. Each test starts from a
 * fixed device location, types "нур" and waits; OpenList then adds the caller's steps and switches
 * from the map to the list. Names pulls the pharmacy names out of a screen in the order shown, so
 * a list order can be compared with Assert.Equal. In the list, row 0 holds the place and dosage
 * controls and row 1 the sort and filter controls, so the pharmacies start at row 2.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Velrevel.Tests
{
    // Jobs 7-9: the pharmacies that hold a query or a medicine, the user's place, one pharmacy's info.
    public class PharmaciesTests
    {
        /// <summary>
        /// Resource name of the list in list mode, used to build the row commands.
        /// </summary>
        const string List = "fragmentPharmaciesListRecyclerView";

        // Near Майдан Независимости in Kyiv, the pharmacies that hold "нур" as a list.
        static string OpenList(AppSession app, params string[] open) =>
            app.Run(new[] { "location 50.45 30.52", "type searchEditText нур", "wait 1500" }.Concat(open).Concat(new[] { "click changeFragment_Map" }).ToArray());

        /// <summary>
        /// The lazy group stops at the first closing guillemet, so each match yields one name, and
        /// the names come out in screen order.
        /// </summary>
        static string[] Names(string screen) =>
            Regex.Matches(screen, "tv_pharmacy_name TextView \"Аптека «(.+?)»\"").Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void PharmaciesForAQuery_MapMarkers_List_Sort_Filter_NearbyTown()
        {
            using (var app = new AppSession())
            {
                // Row 1's wide button searches by the typed text rather than by one medicine, so
                // the screen is titled with the query.
                var screen = app.Run("location 50.45 30.52", "type searchEditText нур", "wait 1500", "row typeAheadRecyclerView 1 wide_button");
                Assert.Contains("activity: PharmaciesActivity \"нур\"", screen);
                // Before zooming, the marker gives only its coordinates.
                Assert.Contains("marker 1: 50.4475,30.5224", screen);
                // Zoomed in to the user, a marker shows the pharmacy's lowest price.
                Assert.Contains("marker 1: 50.4475,30.5224 84.90", app.Run("click currentLocationFab"));

                // The map toggle switches to the list, whose header counts the medicines and the
                // pharmacies.
                screen = app.Run("click changeFragment_Map");
                Assert.Contains("text TextView \"2 препарата в 5 аптеках\"", screen);
                // Default order, which later row indexes rely on: row 2 is Круглосуточная and row
                // 4 is Печерская.
                Assert.Equal(new[] { "Круглосуточная", "Подол", "Печерская", "Здоровье", "Голосеево" }, Names(screen));

                // Choosing dialog item 1 sorts by price: the cheapest stays first and Здоровье
                // moves ahead of Подол.
                screen = app.Run("row " + List + " 1 sorted_by", "dialog 1");
                Assert.Contains("sorted_by TextView \"По цене\"", screen);
                Assert.Equal(new[] { "Круглосуточная", "Здоровье", "Подол", "Печерская", "Голосеево" }, Names(screen));

                // Open now: the 24-hour pharmacy always is, «Подол» (closed every day) never.
                screen = app.Run("row " + List + " 1 filtered_by", "dialog 2");
                Assert.Contains("Круглосуточная", Names(screen));
                Assert.DoesNotContain("Подол", Names(screen));

                // Choosing dialog item 0 brings back every pharmacy. With five of them at rows 2
                // to 6, row 8 lies past the town's list and opens the nearby town.
                screen = app.Run("row " + List + " 1 filtered_by", "dialog 0", "row " + List + " 8", "click changeFragment_Map");
                Assert.Contains("activity: NearbyTownPharmaciesActivity", screen);
                Assert.Contains("text2 TextView \"Бровары\"", screen);
                // That screen lists only the nearby town's pharmacy.
                Assert.Equal(new[] { "Бровары-Центр" }, Names(screen));
            }
        }

        [Fact]
        public void PharmaciesForAMedicine_TheDosageDialogNarrowsToOneDosageAndBack()
        {
            using (var app = new AppSession())
            {
                // Row 0 of the suggestions is the medicine itself, so pharmacies are looked up for
                // Нурофен, at first across every dosage.
                var screen = OpenList(app, "row typeAheadRecyclerView 0", "click PharmaciesButton");
                Assert.Contains("activity: PharmaciesActivity \"Нурофен\"", screen);
                Assert.Contains("medicine_dosage TextView \"Все дозировки\"", screen);

                // The dosage choice sits in row 0, and its dialog lists each dosage.
                screen = app.Run("row " + List + " 0 choose_dosage");
                Assert.Contains("item 1: сусп. д/детей 100 мг/5 мл 100 мл", screen);
                // Choosing the suspension keeps only the three pharmacies that have it and drops
                // the tablet rows.
                screen = app.Run("dialog 1");
                Assert.Contains("medicine_dosage TextView \"сусп. д/детей 100 мг/5 мл 100 мл\"", screen);
                Assert.Equal(new[] { "Круглосуточная", "Здоровье", "Голосеево" }, Names(screen));
                Assert.DoesNotContain("табл. п/о", screen);

                // The neutral button returns to all dosages, and the header count goes back to the
                // full one.
                screen = app.Run("row " + List + " 0 choose_dosage", "dialog neutral");
                Assert.Contains("text TextView \"2 препарата в 5 аптеках\"", screen);
            }
        }

        [Fact]
        public void Location_GivesTownAndAddress_ThenTheUserChangesTownAndAddress()
        {
            using (var app = new AppSession())
            {
                var screen = OpenList(app, "row typeAheadRecyclerView 1 wide_button");
                // Here the detail field holds the town and the town field holds the street address
                // found for the location.
                Assert.Contains("detail TextView \"Киев\"", screen);
                Assert.Contains("town TextView \"Майдан Независимости, 1\"", screen);

                // Changing the town through the suggestions clears the address to a prompt and
                // narrows the list to that town's pharmacy.
                screen = app.Run("row " + List + " 0 detail", "type locationEditText черн", "wait 1500", "row locationSuggestionsRecyclerView 1");
                Assert.Contains("detail TextView \"Чернигов\"", screen);
                Assert.Contains("town TextView \"Укажите ваш адрес\"", screen);
                Assert.Equal(new[] { "Десна" }, Names(screen));

                // Typed street text brings up address suggestions, and row 1 is the one then
                // chosen.
                screen = app.Run("row " + List + " 0 change_address", "type locationEditText Мира", "wait 1500");
                Assert.Contains("\"ул. Мира, 1, Чернигов\"", screen);
                screen = app.Run("row locationSuggestionsRecyclerView 1");
                Assert.Contains("town TextView \"ул. Мира, 1\"", screen);
                // The pharmacy row now gives its distance from the chosen address.
                Assert.Contains("\"Чернигов, просп. Мира, 20 • 524 м\"", screen);

                // A place the user chose stays, though the device is still in Kyiv.
                screen = app.Run("back", "row typeAheadRecyclerView 1 wide_button", "click changeFragment_Map");
                Assert.Contains("town TextView \"ул. Мира, 1\"", screen);
            }
        }

        [Fact]
        public void PharmacyInfo_DetailsPhoneDirectionsShare_FavouriteAddedAndRemoved()
        {
            using (var app = new AppSession())
            {
                OpenList(app, "row typeAheadRecyclerView 1 wide_button");
                // Row 2 is the first pharmacy in default order. Its info shows the distance from
                // the fixed location, the schedule and each product with its price.
                var screen = app.Run("row " + List + " 2");
                Assert.Contains("activity: PharmacyInfoActivity", screen);
                Assert.Contains("pharmacyName TextView \"Аптека «Круглосуточная»\"", screen);
                Assert.Contains("pharmacyDistance TextView \"326 м\"", screen);
                Assert.Contains("pharmacySchedule TextView \"Круглосуточно\"", screen);
                Assert.Contains("\"Нурофен табл. п/о 200 мг №10 — 84.90 · В корзину\"", screen);

                // Phone, directions and share each hand off to another app through an intent, and
                // the screen records the action and its data; directions carry the pharmacy's
                // coordinates.
                Assert.Contains("opened: android.intent.action.DIAL tel:+380441234501", app.Run("click pharmacyPhoneButton"));
                Assert.Contains("opened: android.intent.action.VIEW https://www.google.com/maps/dir/?api=1&destination=50.4475,30.5224", app.Run("click pharmacyDirectionsButton"));
                screen = app.Run("click pharmacyShareButton");
                Assert.Contains("opened: android.intent.action.SEND text/plain", screen);
                // The shared text is the name, address and phone on separate lines; carriage
                // returns are stripped before the match.
                Assert.Contains("Аптека «Круглосуточная»\nКиев, ул. Крещатик, 22\n+380441234501", screen.Replace("\r", ""));

                // The favourite button toggles its caption, here to the remove wording.
                Assert.Contains("pharmacyFavoriteButton Button \"Убрать из моих аптек\"", app.Run("click pharmacyFavoriteButton"));
                // Choosing dialog item 1 filters to the user's own pharmacies, so only the one
                // just added remains.
                screen = app.Run("back", "row " + List + " 1 filtered_by", "dialog 1");
                Assert.Equal(new[] { "Круглосуточная" }, Names(screen));

                // Row 2 is that favourite again; a second tap removes it and the caption turns
                // back.
                screen = app.Run("row " + List + " 2", "click pharmacyFavoriteButton");
                Assert.Contains("pharmacyFavoriteButton Button \"Добавить в мои аптеки\"", screen);
                // «Печерская» has no phone: no phone button.
                screen = app.Run("back", "row " + List + " 1 filtered_by", "dialog 0", "row " + List + " 4");
                // Choosing dialog item 0 clears the filter, so row 4 is the third name in default
                // order.
                Assert.Contains("activity: PharmacyInfoActivity", screen);
                Assert.Contains("pharmacyName TextView \"Аптека «Печерская»\"", screen);
                Assert.DoesNotContain("pharmacyPhoneButton", screen);
            }
        }
    }
}
