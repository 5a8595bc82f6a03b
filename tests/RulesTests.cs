// Rule tests: what the jobs rest on (prices, schedules, the server replies' parsers, the region migration, the cart,
// the converters' round trip, the adapters' row positions), through the app's own code and without the device.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Json;
using System.Linq;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Support.V7.Widget;
using Newtonsoft.Json;
using Plugin.Multilingual;
using Velrevel.droid.Classes.Adapters;
using Velrevel.shared;
using Velrevel.shared.Classes;
using Xunit;


namespace Velrevel.Tests
{
    /// <summary>
    /// Drives the app's shared classes and two adapters directly. Helpers build the server JSON,
    /// pharmacies and bought products, and Prefs keeps preferences in memory.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Turns every single quote into a double quote so JSON can sit in C# strings unescaped;
        /// test JSON therefore can't hold a literal apostrophe.
        /// </summary>
        static JsonValue J(string json) => JsonValue.Parse(json.Replace('\'', '"'));

        // The fields of a pharmacy object (server-api.md 3.1), without braces.
        static string P(int sn, string town, string townName, string lat, string lon = "30.52") =>
            $"'s':{sn},'n_ru':'Аптека {sn}','n_uk':'Аптека {sn} uk','a_ru':'ул. {sn}','a_uk':'вул. {sn}','t_n_ru':'{townName}','t_n_uk':'{townName}'," +
            $"'p':'+38044{sn}','d':'8:00-21:00;8:00-21:00;8:00-21:00;8:00-21:00;8:00-21:00;10:00-18:00;0:00-0:00;','x':{{'t':'{lat}','n':'{lon}'}},'t':'{town}'";

        /// <summary>
        /// Pharmacies that differ only by SN. Each call makes a new instance, so a lookup with one,
        /// as in the cart test, can't match by reference.
        /// </summary>
        static Pharmacy Ph(int sn) => new Pharmacy { SN = sn, Location = new LatLng(50.4475, 30.5224), TownId = "2643", AreaId = "32" };

        /// <summary>
        /// A product with the given code and quantity, a max quantity of 5 unless given, and a
        /// reserve price of 10; its name is "n" followed by the code.
        /// </summary>
        static BoughtProduct Bp(int code, int quantity, int max = 5) =>
            new BoughtProduct { PharmacyGood = new PharmacyGoods { Code = code, Name = "n" + code }, Quantity = quantity, MaxQuantity = max, ReservePrice = 10 };

        // ---------------------------------------------------------------- Price

        [Theory]
        [InlineData("19,99", 19.99, "19", "99", false, "19.99")]
        [InlineData("19.99", 19.99, "19", "99", false, "19.99")]
        [InlineData("400", 400d, "400", "00", false, "400.00")]
        [InlineData("12,5", 12.5, "12", "5", false, "12.5")]
        [InlineData("12,34,56", 12.34, "12", "34", false, "12.34")]
        [InlineData("-1", -1d, "-1", "00", true, "-1.00")]
        [InlineData("-1.0", -1d, "-1", "00", false, "-1.00")]
        [InlineData(" ", -1d, "-1", "-1", true, "-1.-1")]
        [InlineData("abc", -1d, "-1", "-1", true, "-1.-1")]
        public void Price_ParsesCommaOrDot_AndPriceConverterKeepsEveryPart(string text, double value, string integral, string fraction, bool unknown, string shown)
        {
            // A comma or a dot separates the cents, and "12,34,56" keeps its first two parts only.
            // A bare "-1" is the unknown marker, while "-1.0" is the known value -1. Text that
            // doesn't parse becomes unknown with both parts "-1", shown as "-1.-1".
            var price = new Price(text);
            // Each check runs on the price and on a JSON round-tripped copy, so serialization must
            // keep the parts and the unknown flag, not just the value.
            foreach (var p in new[] { price, JsonConvert.DeserializeObject<Price>(JsonConvert.SerializeObject(price)) })
            {
                Assert.Equal(value, p.Value, 6);
                Assert.Equal((integral, fraction, unknown), (p.IntegralPart, p.FractionalPart, p.IsUnknown));
                Assert.Equal(shown, p.ToString());
                // The HTML form puts the prefix, a space, the integral part, a dot and then the
                // fraction in small.
                Assert.Equal($"Всего {integral}.<small>{fraction}</small>", p.ToHtmlStringAfter("Всего"));
            }
        }

        [Theory]
        [InlineData(169.8, "169.80", false)]
        [InlineData(59.97, "59.97", false)]
        [InlineData(400, "400.00", false)]
        [InlineData(-1, "-1.00", true)]
        public void Price_FromDouble_ShowsTwoDigitCents(double value, string shown, bool unknown)
        {
            // From a double the cents always have two digits, so 169.8 shows as "169.80"; -1
            // counts as unknown here too.
            Assert.Equal((shown, unknown), (new Price(value).ToString(), new Price(value).IsUnknown));
        }

        [Fact]
        public void Price_UnknownSortsAfterKnown_AndMinPrefersKnown()
        {
            // Price orders by its own comparison: the unknown "-1" and "" go after the known ones,
            // so the first two are 12.00 and 89.50.
            var sorted = new[] { "-1", "89,50", "", "12" }.Select(s => new Price(s)).OrderBy(p => p).Select(p => p.ToString());
            Assert.Equal(new[] { "12.00", "89.50" }, sorted.Take(2));
            // Min picks the known price over an unknown one and ignores a null argument.
            Assert.Equal("84.90", Price.Min(new Price("-1"), new Price("84,90")).ToString());
            Assert.Equal("84.90", Price.Min(new Price("84,90"), null).ToString());
        }

        // ---------------------------------------------------------------- Schedule

        const string W = "8:00-21:00;", O = "0:00-0:00;", R = "0:00-23:59;";

        /// <summary>
        /// Days run Monday to Sunday; O (0:00-0:00) is a day off and R (0:00-23:59) is round the
        /// clock. The short text names a run of equal days by its first and last day, so five W
        /// days give "Пн,Пт". RoundTheClock needs all seven days to be R, so six R days and a
        /// Sunday off don't count. A value without the closing ';', as in the last row, parses as
        /// all days off.
        /// </summary>
        [Theory]
        [InlineData(W + W + W + W + W + "10:00-18:00;" + O, false, false, "Пн,Пт: 8:00 - 21:00 Сб: 10:00 - 18:00 Вс: выходной")]
        [InlineData(W + W + W + W + W + O + O, false, false, "Пн,Пт: 8:00 - 21:00 Сб,Вс: выходной")]
        [InlineData(O + W + O + W + O + W + O, false, false, "Пн: выходной Вт: 8:00 - 21:00 Ср: выходной Чт: 8:00 - 21:00 Пт: выходной Сб: 8:00 - 21:00 Вс: выходной")]
        [InlineData(R + R + R + R + R + R + R, true, false, "круглосуточно")]
        [InlineData(R + R + R + R + R + R + O, false, false, "Пн,Сб: круглосуточно Вс: выходной")]
        [InlineData(O + O + O + O + O + O + O, false, true, "выходной")]
        [InlineData("8:00-21:00;8:00-21:00;8:00-21:00;8:00-21:00;8:00-21:00;8:00-21:00;8:00-21:00", false, true, "выходной")]
        public void Schedule_ParsesFlagsAndShortText(string value, bool roundTheClock, bool dayOff, string text)
        {
            var s = new Schedule(value);
            Assert.Equal((roundTheClock, dayOff, text), (s.RoundTheClock, s.DayOff, s.ToShortTextFormat()));
            // A day-off schedule is never open and has no next opening, so WillOpenAt answers with
            // an empty string.
            if (dayOff)
            {
                Assert.False(s.IsOpened());
                Assert.Equal("", s.WillOpenAt(out _));
            }
            // 0:00-23:59 is open all day, its last minute too.
            if (roundTheClock)
                Assert.True(s.IsOpened());
        }

        // Days are counted from today, so the assertions hold on any day of the week.
        [Theory]
        [InlineData(1, "9:00-18:00", "9:00")]
        [InlineData(3, "10:30-20:00", "10:30")]
        [InlineData(6, "7:00-8:00", "7:00")]
        public void Schedule_ClosedToday_OpensOnTheNextWorkingDay(int daysAhead, string hours, string opensAt)
        {
            // DayOfWeek counts Sunday as 0; adding 6 mod 7 makes Monday 0 and Sunday 6, the
            // schedule's order. On a Wednesday (3), today is 2.
            var today = ((int)DateTime.Now.DayOfWeek + 6) % 7;
            var days = Enumerable.Repeat("0:00-0:00", 7).ToArray();
            // Only the day daysAhead away is open, wrapping past Sunday: from Saturday (5), 3 days
            // ahead is index 1, Tuesday.
            days[(today + daysAhead) % 7] = hours;
            var s = new Schedule(string.Join(";", days) + ";");
            Assert.False(s.IsOpened());
            Assert.True(s.CurrentDayHours().DayOff());
            // WillOpenAt gives that day's opening time and its index, in the same Monday-first
            // numbering.
            Assert.Equal(opensAt, s.WillOpenAt(out var day));
            Assert.Equal((today + daysAhead) % 7, day);

            // With today at 0:00-23:59 the pharmacy is open now. The schedule still isn't round
            // the clock, because the other days stay closed; the hours print with spaces around
            // the dash.
            days[today] = "0:00-23:59";
            s = new Schedule(string.Join(";", days) + ";");
            Assert.Equal("0:00 - 23:59", s.CurrentDayHours().ToString());
            Assert.False(s.RoundTheClock);
            Assert.True(s.IsOpened());
        }

        // ---------------------------------------------------------------- sorts and URLs

        [Fact]
        public void Sorts_ByPrice_PutsAPharmacyWithoutRestsLast()
        {
            // 103 has a price of 95.00 but a reserve price of 80.00, 101 has only a price of
            // 90.00, and 102 has no rests.
            var byPharmacy = new Dictionary<Pharmacy, List<Rest>> { [Ph(101)] = new List<Rest> { new Rest { Price = new Price("90,00") } },
                [Ph(102)] = new List<Rest>(), [Ph(103)] = new List<Rest> { new Rest { Price = new Price("95,00"), ReservePrice = new Price("80,00") } } };
            Sorts.ByPrice(ref byPharmacy);
            // ByPrice replaces the dictionary through ref, and its key order is the result. 103
            // comes first on its 80.00 reserve price, ahead of 101's 90.00, and the pharmacy
            // without rests comes last.
            Assert.Equal(new[] { 103, 101, 102 }, byPharmacy.Keys.Select(p => p.SN));
        }

        // The server reads coordinates with a dot, whatever the device's culture writes.
        [Fact]
        public void UrlBuilder_WritesCoordinatesWithADot_InACommaCulture()
        {
            var before = CultureInfo.CurrentCulture;
            // uk-UA writes decimals with a comma, which the URLs must not follow.
            CultureInfo.CurrentCulture = new CultureInfo("uk-UA");
            try
            {
                var at = new LatLng(50.45, 30.52);
                // Address puts lon before lat, while Rests puts lat first.
                Assert.EndsWith("getregion/?lon=30.52&lat=50.45&getaddress=1", VelrevelUrlBuilder.Address(at));
                Assert.EndsWith("getrest/?lat=50.45&lon=30.52&dosage_id=5001", VelrevelUrlBuilder.Rests(new Region { PreciseLocation = at }, 5001));
                // Without a precise location, the midpoint of the bounds is sent: (50.75 + 50.25)
                // / 2 = 50.5 and (30.75 + 30.25) / 2 = 30.5. The query is percent-encoded.
                var town = new Region { Northeast = new LatLng(50.75, 30.75), Southwest = new LatLng(50.25, 30.25) };
                Assert.EndsWith("getrest/?lat=50.5&lon=30.5&q=%D0%BD%D1%83%D1%80", VelrevelUrlBuilder.Rests(town, VelrevelUrlBuilder.SearchType.SearchTypeGoods, "нур"));
            }
            finally
            {
                // Restores the culture so later tests don't run under uk-UA.
                CultureInfo.CurrentCulture = before;
            }
        }

        // ---------------------------------------------------------------- JSON parsers

        [Theory]
        [InlineData("{'result':0,'response':[")]
        [InlineData("{'Result':0,'Response':[")]
        public void Json_Envelope_GivesData_OrErrorMessageAsTExceptionOrNoData(string head)
        {
            // Both casings of the envelope keys are read. The birthdate's time of day is midnight,
            // so it equals the plain date.
            var user = JsonTo.JsonToUserProfile(J(head + "{'id':'u1','email':'a@b.ua','name':'Иван','birthdate':'1990-05-01 00:00:00','phone':'+380501234567'}]}"));
            Assert.Equal(("u1", "a@b.ua", "Иван", new DateTime(1990, 5, 1), "+380501234567"), (user.Id, user.Email, user.Name, user.Birthdate, user.Phone));
            // An empty response object is no error, so this call must not throw.
            JsonTo.JsonToError(J(head + "{}]}"));

            var error = J(head + "{'error_message':'Неверный пароль'}]}");
            // An error_message becomes a TException carrying that text from both of these parsers,
            // while the instruction and groups parsers answer null.
            Assert.Equal("Неверный пароль", Assert.Throws<TException>(() => JsonTo.JsonToError(error)).Message);
            Assert.Equal("Неверный пароль", Assert.Throws<TException>(() => JsonTo.JsonToUserProfile(error)).Message);
            Assert.Null(JsonTo.JsonToInstruction(error, "q", out _));
            Assert.Null(JsonTo.JsonToGroupsList(error, "q"));
        }

        // AndroidUrlBuilder.FetchWebRequestAsync answers "" when the body is not JSON.
        [Fact]
        public void Json_EmptyStringReply_MeansNoData()
        {
            // JsonValue converts from a string implicitly, which gives the empty-string reply the
            // parsers receive.
            JsonValue empty = "";
            Assert.Empty(JsonTo.JsonToDosagesList(empty));
            Assert.Empty(JsonTo.JsonToReservesInfos(empty));
            Assert.Empty(JsonTo.JsonToPharmaciesList(empty, ""));
            Assert.Null(JsonTo.JsonToInstruction(empty, "q", out _));
            Assert.Null(JsonTo.JsonToUserProfile(empty));
            Assert.Null(JsonTo.JsonToRegion(empty));
            Assert.Equal("", JsonTo.JsonToMedicinesList(empty, out var items));
            Assert.Empty(items);
            // An empty reply falls back to the "map" variant.
            Assert.Equal("map", JsonTo.JsonToABTest(empty));
            // JsonToError still throws on it, but not a TException, so an empty reply is never
            // shown as a server message.
            Assert.IsNotType<TException>(Assert.ThrowsAny<Exception>(() => JsonTo.JsonToError(empty)));
            // Both out dictionaries are still set, and both are empty.
            Assert.Empty(JsonTo.JsonRestsAndPharmaciesToDictionary(empty, new List<Pharmacy>(), new Region(), out var town, out var nearby));
            Assert.Empty(town);
            Assert.Empty(nearby);
        }

        [Theory]
        [InlineData("ru", "Нурофен", "Нурофєн")]
        [InlineData("uk", "Нурофєн", "Нурофен")]
        public void Json_TypeAhead_EchoesRequestId_PutsNInTheUiLanguage_AndReadsTheHint(string lang, string ru, string uk)
        {
            var before = CrossMultilingual.Current.CurrentCultureInfo;
            // The UI language decides which of n and n2 is Russian: with ru, n holds the Russian
            // name, and with uk it holds the Ukrainian one.
            CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo(lang);
            try
            {
                var n = lang == "ru" ? ru : uk;
                var n2 = lang == "ru" ? uk : ru;
                // The numeric request_id comes back as the string "7". Items missing n or id are
                // dropped, which leaves one.
                Assert.Equal("7", JsonTo.JsonToMedicinesList(J($"{{'result':0,'response':[{{'request_id':7,'medicine_items':[{{'id':'nurofen','n':'{n}','n2':'{n2}'}},{{'id':'x'}},{{'n':'y'}}]}}]}}"), out var items));
                var m = Assert.Single(items);
                // The name converts to a string in the UI language, which is n in both cases.
                Assert.Equal(("nurofen", ru, uk, n), (m.MedicineId, m.MedicineName.ValueRU, m.MedicineName.ValueUK, (string)m.MedicineName));
            }
            finally
            {
                CrossMultilingual.Current.CurrentCultureInfo = before;
            }
            // Without a request_id the reply gives an empty string and no items, even for a
            // complete item.
            Assert.Equal("", JsonTo.JsonToMedicinesList(J("{'result':0,'response':[{'medicine_items':[{'id':'a','n':'A'}]}]}"), out var none));
            Assert.Empty(none);
            // For a hint, medicine_items is a single object whose n is the hint; an empty object
            // leaves the hint null.
            Assert.Equal("8", JsonTo.JsonToHint(J("{'result':0,'response':[{'request_id':'8','medicine_items':{'n':'Нурофен'}}]}"), out var hint));
            Assert.Equal("Нурофен", hint);
            JsonTo.JsonToHint(J("{'result':0,'response':[{'request_id':'9','medicine_items':{}}]}"), out hint);
            Assert.Null(hint);
        }

        [Fact]
        public void Json_Dosages_KeepOnlyItemsWithEveryKey()
        {
            // Only the first item is kept: 5002 lacks ag, "abc" is no number for id, and "z" is
            // none for ig.
            var list = JsonTo.JsonToDosagesList(J("{'result':0,'response':[{'id':5001,'t':'табл. 200 мг №10','pid':'r','pt':'Reckitt','ig':700,'ag':'ibu'}," +
                "{'id':5002,'t':'x','pid':'r','pt':'R','ig':700},{'id':'abc','t':'x','pid':'r','pt':'R','ig':1,'ag':'a'},{'id':5003,'t':'x','pid':'r','pt':'R','ig':'z','ag':'a'}]}"));
            var d = Assert.Single(list);
            Assert.Equal((5001, "табл. 200 мг №10", "r", "Reckitt", 700, "ibu"), (d.DosageId, d.DosageTitle, d.ProducerId, d.ProducerTitle, d.InstructionGroup, d.AnalogueGroup));
            // An empty response array gives an empty list.
            Assert.Empty(JsonTo.JsonToDosagesList(J("{'result':0,'response':[]}")));
        }

        [Fact]
        public void Json_Region_XIsNortheast_YIsSouthwest_AndAddressIsRead()
        {
            var address = "";
            // The address comes out through the ref argument.
            var r = JsonTo.JsonToRegion(J("{'result':0,'response':[{'id':'2643','a':'Киевская обл.','t':'Киев','x':{'t':'50.59','n':'30.83'},'y':{'t':'50.21','n':'30.24'},'a_id':'32','addr':'ул. Крещатик, 22'}]}"), ref address);
            // FormattedAddress is the town, then the area.
            Assert.Equal(("2643", "32", "Киев", "Киев, Киевская обл.", "ул. Крещатик, 22"), (r.Id, r.AreaId, r.TownName, r.FormattedAddress, address));
            Assert.Equal((50.59, 30.83, 50.21, 30.24), (r.Northeast.Latitude, r.Northeast.Longitude, r.Southwest.Latitude, r.Southwest.Longitude));
            // CityCenter is the midpoint of the bounds: (50.59 + 50.21) / 2 = 50.4.
            Assert.Equal(50.4, r.CityCenter.Latitude, 6);
            // No precise location was read, so IsPrecisePlace is false.
            Assert.False(r.IsPrecisePlace);
        }

        // The town's pharmacies, the nearby towns' groups, and the area filter; region "0" puts a pharmacy in both.
        [Theory]
        [InlineData("2643", "101", "Бровары")]
        [InlineData("0", "101,201", "Киев,Бровары")]
        public void Json_RestsAndPharmacies_SplitByTown_FilterByArea_SortRowsByPrice(string regionId, string townSns, string nearbyTowns)
        {
            // Pharmacies without an s field or without the longitude n are dropped. That leaves
            // 101, 102, 201 and 401 in order, each tagged with area "32" from the argument.
            var pharmacies = JsonTo.JsonToPharmaciesList(J("{'result':0,'response':[{'sn':[]},{" + P(101, "2643", "Киев", "50.45") + "},{" + P(102, "2643", "Киев", "50.44") +
                "},{" + P(201, "2700", "Бровары", "50.51", "30.79") + "},{" + P(401, "3500", "Львов", "49.84", "24.03") + "},{" + P(301, "2643", "Киев", "50.1").Replace(",'n':'30.52'", "") + "}]}"), "32");
            Assert.Equal(new[] { 101, 102, 201, 401 }, pharmacies.Select(p => p.SN));
            Assert.Equal(("32", "Аптека 101 uk", 50.45, 30.52), (pharmacies[0].AreaId, pharmacies[0].Name.ValueUK, pharmacies[0].Location.Latitude, pharmacies[0].Location.Longitude));
            // Moving 401 to area 46 makes the area filter drop it, since the region's area is 32.
            pharmacies[3].AreaId = "46";
            var region = new Region { Id = regionId, AreaId = "32", AreaName = "Киевская обл.", TownName = "Киев", Northeast = new LatLng(50.59, 30.83), Southwest = new LatLng(50.21, 30.24) };

            // Rests are kept only for listed pharmacies and for goods that have a dosage id.
            // Pharmacy 999, code 999 and good 123458 fall out, and with them goes 102, whose only
            // rest was 123458.
            var all = JsonTo.JsonRestsAndPharmaciesToDictionary(J("{'result':0,'response':[{'pharmacy_goods':[{'c':123456,'id':5001,'n':'Нурофен 200','p':'Reckitt'}," +
                "{'c':123457,'id':5002,'n':'Нурофен 400','p':'Reckitt'},{'c':123458,'n':'no dosage','p':'x'}],'rests':[" +
                "{'s':101,'z':12,'rest':[{'c':123457,'p':'132,00'},{'c':123456,'p':'89,50','pr':'84,90','qr':'2,7'},{'c':999,'p':'1,00'}]}," +
                "{'s':999,'z':12,'rest':[{'c':123456,'p':'1,00'}]},{'s':102,'z':13,'rest':[{'c':123458,'p':'5,00'}]}," +
                "{'s':401,'z':12,'rest':[{'c':123456,'p':'70,00'}]},{'s':201,'z':14,'rest':[{'c':123457,'p':'95,00','pr':'80,00','qr':0},{'c':123456,'p':'90,00'}]}]}]}"),
                pharmacies, region, out var town, out var nearby);

            Assert.Equal(new[] { 101, 201 }, all.Keys.Select(p => p.SN));
            // With region 2643 the town holds only 101 and Бровары forms a nearby group. With
            // region "0" both pharmacies count as the town's, while Бровары still forms a group.
            Assert.Equal(townSns, string.Join(",", town.Keys.Select(p => p.SN)));
            Assert.Equal(nearbyTowns, string.Join(",", nearby.Keys));
            Assert.True(nearby["Бровары"].Distance > 20000 && nearby["Бровары"].Distance < 40000);
            var rests = all[pharmacies[0]];
            // The pharmacy's z value becomes its Zoom.
            Assert.Equal(12, pharmacies[0].Zoom);
            // Rows are sorted by price, so 123456 at 89.50 comes before 123457 at 132.00, though
            // it is listed after it.
            Assert.Equal(new[] { 123456, 123457 }, rests.Select(r => r.PharmacyGood.Code));
            // The reserve quantity "2,7" is cut to 2, and a row without pr has an unknown reserve
            // price.
            Assert.Equal(("89.50", "84.90", 2), (rests[0].Price.ToString(), rests[0].ReservePrice.ToString(), rests[0].ReserveQuantity));
            Assert.True(rests[1].ReservePrice.IsUnknown);
            // This sort uses the plain price: in 201, 90.00 comes before 95.00 even though the
            // latter's reserve price is 80.00.
            Assert.Equal(new[] { 123456, 123457 }, all[pharmacies[2]].Select(r => r.PharmacyGood.Code));

            var dialogs = 0;
            // A result of 1 gives an empty dictionary and calls the callback once.
            Assert.Empty(JsonTo.JsonRestsAndPharmaciesToDictionary(J("{'result':1,'response':[{'pharmacy_goods':[],'rests':[],'error_message':'нет'}]}"),
                pharmacies, region, out town, out nearby, () => dialogs++));
            Assert.Equal(1, dialogs);
        }

        [Fact]
        public void Json_ReservesInfos_KeepCompleteReservesAndDetailLines_AndCountTheirProducts()
        {
            // Fields shared by the two full reserves.
            const string reserve = "'Code':100017,'CodeForUser':'017-345','CustomerName':'Иван','CustomerPhone':'+380501234567','CustomerEmail':'i@b.ua','Comment':''," +
                "'StatusMap':{'1':'Отправлен','3':'Готов к выдаче','6':'Выкуплен'},'UserStatus':3,'CancelReason':'','ReserveDate':'2020-06-07 12:30:00',";
            // The second full reserve has no Details and is not kept, and neither is the removed
            // entry. The third detail line lacks NeedOrder and is dropped; Price is read both from
            // text "84,90" and from the number 132.
            var list = JsonTo.JsonToReservesInfos(J("{'result':0,'response':[{'Id':'r1'," + reserve + "'Cancel':false,'Details':[" +
                "{'InnerCode':123456,'Name':'Нурофен','Producer':'R','Price':'84,90','Qty':2,'NeedOrder':false}," +
                "{'InnerCode':123457,'Name':'Нурофен 400','Producer':'R','Price':132,'Qty':1,'NeedOrder':true}," +
                "{'InnerCode':123458,'Name':'x','Producer':'R','Price':'1,00','Qty':1}]," + P(101, "2643", "Киев", "50.45") + "}," +
                "{'reserveid':'r0','removed':1},{'Id':'r2'," + reserve + "'Cancel':0," + P(101, "2643", "Киев", "50.45") + "}]}"));

            var r = Assert.Single(list);
            // StatusMap keys are read as numbers.
            Assert.Equal(("r1", 100017, "017-345", 3, false, new DateTime(2020, 6, 7, 12, 30, 0)), (r.Id, r.Code, r.CodeForUser, r.UserStatus, r.Cancel, r.ReserveDate));
            Assert.Equal("Готов к выдаче", r.StatusMap[3]);
            Assert.Equal((101, "2643"), (r.Pharmacy.SN, r.Pharmacy.TownId));
            Assert.NotNull(r.Pharmacy.ScheduleValue);
            Assert.Equal(new[] { 123456, 123457 }, r.Details.Select(d => d.InnerCode));
            Assert.Equal("84.90", r.Details[0].Price.ToString());
            // ProductsCount sums Qty: 2 + 1 = 3. The total is 84.90 × 2 + 132 × 1 = 301.80.
            Assert.Equal(3, r.ProductsCount());
            Assert.Equal("301.80", new Price(r.TotalReservePrice()).ToString());
        }

        // ---------------------------------------------------------------- Region migration, cart, converters

        [Fact]
        public void Region_Load_MigratesOlderKeysToRegionV3()
        {
            var prefs = new Prefs();
            // The older layout keeps the region fields in regionV2 and each coordinate in its own
            // key, written with a comma or a dot.
            prefs.PutString("regionV2", "{\"Id\":\"2643\",\"AreaName\":\"Киевская обл.\",\"TownName\":\"Киев\",\"AreaId\":\"32\"}");
            foreach (var (key, value) in new[] { ("PL1", "50,4475"), ("PL2", "30.5224"), ("NE1", "50,59"), ("NE2", "30,83"), ("SW1", "50,21"), ("SW2", "30,24") })
                prefs.PutString("region" + key + "V2", value);
            // Load moves all of it into regionV3 and removes the older keys, so a second Load
            // reads the new form and gets the same values.
            var r = Region.Load(prefs);
            Assert.Equal(new[] { "regionV3" }, prefs.Values.Keys);
            foreach (var region in new[] { r, Region.Load(prefs) })
            {
                Assert.Equal(("2643", "32", "Киев, Киевская обл."), (region.Id, region.AreaId, region.FormattedAddress));
                Assert.Equal((50.4475, 30.5224, 50.59, 30.83, 50.21, 30.24), (region.PreciseLocation.Latitude, region.PreciseLocation.Longitude,
                    region.Northeast.Latitude, region.Northeast.Longitude, region.Southwest.Latitude, region.Southwest.Longitude));
                // A stored precise location makes IsPrecisePlace true.
                Assert.True(region.IsPrecisePlace);
            }

            prefs = new Prefs();
            // The oldest key isn't migrated: the region comes back without an Id, location
            // updating is turned on, and the key is removed.
            prefs.PutString("region", "{\"Id\":\"5\"}");
            Assert.Null(Region.Load(prefs).Id);
            Assert.True(prefs.GetBoolean("autoupdateLocation", false));
            Assert.False(prefs.Contains("region"));
        }

        [Fact]
        public void Cart_CountsQuantities_AndFindsReserveByPharmacy_AfterSaving()
        {
            var cart = new Cart();
            cart.Add(new Reserve { Pharmacy = Ph(101), BoughtProducts = { Bp(123456, 2), Bp(123457, 1) } });
            cart.Add(new Reserve { Pharmacy = Ph(201), BoughtProducts = { Bp(123456, 3) } });
            var prefs = new Prefs();
            // The cart is stored as JSON under "cart", which GetCart reads back.
            prefs.PutString("cart", JsonConvert.SerializeObject(cart));
            var saved = prefs.GetCart();
            // Two reserves, with products summed by quantity: 2 + 1 + 3 = 6.
            Assert.Equal((2, 6), (saved.ReservesCount, saved.ProductsCount));
            Assert.Equal(3, saved.GetReserve(Ph(201)).BoughtProducts[0].Quantity);
            Assert.Equal(1, saved.IndexOf(saved.GetReserve(Ph(201))));
            // A pharmacy with no reserve gives null.
            Assert.Null(saved.GetReserve(Ph(999)));
            Assert.Equal(new[] { 101, 201 }, saved.Pharmacies.Select(p => p.SN));
            // Empty preferences give an empty cart rather than null.
            Assert.Equal(0, new Prefs().GetCart().ProductsCount);
        }

        /// <summary>
        /// A tuple of every field, so that Assert.Equal compares two pharmacies field by field.
        /// </summary>
        static object Fields(Pharmacy p) => (p.SN, p.Name.ValueRU, p.Name.ValueUK, p.Address.ValueRU, p.Address.ValueUK, p.TownName.ValueRU, p.TownName.ValueUK,
            p.TownId, p.PhoneNumber, p.Schedule, p.Location.Latitude, p.Location.Longitude, p.Zoom, p.AreaId);

        // Pharmacies and medicines travel as strings (TypeConverter) in preferences and intents; the device's culture writes a comma.
        [Theory]
        [InlineData("ru-RU")]
        [InlineData("")]
        public void Converters_RoundTripEveryField_AloneAndInsideCollections(string culture)
        {
            var before = CultureInfo.CurrentCulture;
            // An empty name is the invariant culture, which writes a dot, while ru-RU writes a
            // comma.
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                var ph = JsonTo.JsonToPharmaciesList(J("{'result':0,'response':[{" + P(101, "2643", "Киев", "50.4475", "30.5224") + "}]}"), "32")[0];
                ph.Zoom = 12;
                // Checked alone through its TypeConverter, inside a list, and as a dictionary key,
                // which Json.NET writes as a string through the TypeConverter.
                var converter = TypeDescriptor.GetConverter(typeof(Pharmacy));
                Assert.Equal(Fields(ph), Fields((Pharmacy)converter.ConvertFromString(converter.ConvertToString(ph))));
                Assert.Equal(Fields(ph), Fields(JsonConvert.DeserializeObject<List<Pharmacy>>(JsonConvert.SerializeObject(new List<Pharmacy> { ph }))[0]));
                var byPharmacy = JsonConvert.DeserializeObject<Dictionary<Pharmacy, int>>(JsonConvert.SerializeObject(new Dictionary<Pharmacy, int> { [ph] = 1 }));
                Assert.Equal(Fields(ph), Fields(byPharmacy.Keys.Single()));

                // The name holds quotes, so its string form has to escape them to survive as a
                // key.
                var med = new MedicineItem { MedicineId = "nurofen", MedicineName = { ValueRU = "Нурофен \"200\"", ValueUK = "Нурофєн" } };
                var saved = JsonConvert.DeserializeObject<Dictionary<MedicineItem, List<Dosage>>>(JsonConvert.SerializeObject(
                    new Dictionary<MedicineItem, List<Dosage>> { [med] = new List<Dosage> { new Dosage { DosageId = 5001 } } }));
                var m = saved.Keys.Single();
                Assert.Equal(("nurofen", "Нурофен \"200\"", "Нурофєн", 5001), (m.MedicineId, m.MedicineName.ValueRU, m.MedicineName.ValueUK, saved[m][0].DosageId));
                m = JsonConvert.DeserializeObject<List<MedicineItem>>(JsonConvert.SerializeObject(new List<MedicineItem> { med }))[0];
                Assert.Equal(("nurofen", "Нурофен \"200\"", "Нурофєн"), (m.MedicineId, m.MedicineName.ValueRU, m.MedicineName.ValueUK));
            }
            finally
            {
                CultureInfo.CurrentCulture = before;
            }
        }

        // ---------------------------------------------------------------- adapters

        class Changes : RecyclerView.AdapterDataObserver
        {
            /// <summary>
            /// The start row of each change notification, in order.
            /// </summary>
            public readonly List<int> Rows = new List<int>();
            public override void OnItemRangeChanged(int positionStart, int itemCount) => Rows.Add(positionStart);
        }

        [Fact]
        public void PurchasesAdapter_PharmacyRowFirst_ChangesFoundByRealCodeNotifyProductRow()
        {
            // The first product's stored code is 1123456, yet below it is reached through 123456.
            var products = new List<BoughtProduct> { Bp(1123456, 2), Bp(123457, 3) };
            var adapter = new PurchasesRecyclerAdapter(Ph(101), products);
            var changes = new Changes();
            adapter.RegisterAdapterDataObserver(changes);
            // Row 0 is the pharmacy (view type 0), and each product takes a row of type 1 after
            // it.
            Assert.Equal(3, adapter.ItemCount);
            Assert.Equal(new[] { 0, 1, 1 }, Enumerable.Range(0, 3).Select(adapter.GetItemViewType));

            // Setting the quantity to 1 also caps MaxQuantity at 1. Each change notifies the
            // product's row, 1 or 2, and the unknown code 999 notifies nothing.
            adapter.QuantityChanged(123456, 1);
            adapter.PriceChanged(123457, 99.5);
            adapter.QuantityAndPriceChanged(123457, 2, 80);
            adapter.QuantityChanged(999, 1);
            Assert.Equal(new[] { 1, 2, 2 }, changes.Rows);
            Assert.Equal((1, 1), (products[0].Quantity, products[0].MaxQuantity));
            // QuantityAndPriceChanged sets the quantity and max to 2 and the reserve price to 80.
            Assert.Equal((2, 2, 80d), (products[1].Quantity, products[1].MaxQuantity, products[1].ReservePrice));
        }

        // Reserves with UserStatus 6 or more are ended; the "actual" list marks its last row "show all" when exactly 4 are.
        [Theory]
        [InlineData("1,6,7,8,6", 4)]
        [InlineData("6,7,8,6", 3)]
        [InlineData("1,6,7,8", -1)]
        [InlineData("6,7,8,6,6", -1)]
        public void ReservesHistoryAdapter_ShowAllRowOnlyWhenExactlyFourEnded(string statuses, int showAllRow)
        {
            // The show-all row takes the place of the last reserve, because ItemCount stays the
            // list's count: it is row 4 of five and row 3 of four.
            var reserves = statuses.Split(',').Select(s => new ReserveInfo { UserStatus = int.Parse(s) }).ToList();
            var rows = Enumerable.Range(0, reserves.Count);
            var actual = new ReservesHistoryRecyclerAdapter(null, reserves);
            Assert.Equal(reserves.Count, actual.ItemCount);
            Assert.Equal(rows.Select(i => i == showAllRow ? 1 : 0), rows.Select(actual.GetItemViewType));
            // An adapter built with false never shows that row.
            Assert.All(rows, i => Assert.Equal(0, new ReservesHistoryRecyclerAdapter(null, reserves, false).GetItemViewType(i)));
        }

        // In-memory preferences: the app's code reads and writes ISharedPreferences only.
        class Prefs : ISharedPreferences, ISharedPreferencesEditor
        {
            /// <summary>
            /// Public so that a test can check which keys remain.
            /// </summary>
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            /// <summary>
            /// Casts the stored object, so reading a key through another type's getter throws.
            /// </summary>
            T Get<T>(string key, T defValue) => Values.TryGetValue(key, out var v) ? (T)v : defValue;
            ISharedPreferencesEditor Put(string key, object value) { Values[key] = value; return this; }
            public bool Contains(string key) => Values.ContainsKey(key);
            /// <summary>
            /// The editor is the preferences object itself, so a put is visible at once and Apply
            /// has nothing to do.
            /// </summary>
            public ISharedPreferencesEditor Edit() => this;
            public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
            public int GetInt(string key, int defValue) => Get(key, defValue);
            public string GetString(string key, string defValue) => Get(key, defValue);
            /// <summary>
            /// Listeners are not kept, so no change is ever reported.
            /// </summary>
            public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) { }
            public void UnregisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) { }
            public void Apply() { }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) { Values.Remove(key); return this; }
        }
    }
}
