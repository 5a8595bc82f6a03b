/*
 * Static helper extensions for the Android app. They cover connectivity, location and Play
 * Services checks; dialogs, snackbars and the keyboard; text formatting for phone numbers,
 * distances, counts and opening hours; bitmaps and badges; preference-backed user id and cart;
 * dictionary reordering; and a batch instruction fetch. The class holds no state of its own.
 * GetUserId can write a new id into the preferences it is given, and
 * UpdateSavedInstructionsFromDosagesAsync fills the caller's dictionary. Every dialog helper goes
 * through ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.Net;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Newtonsoft.Json;
using Plugin.Multilingual;
using Velrevel.droid;
using Velrevel.droid.Classes;
using Velrevel.droid.Classes.Views;
using Velrevel.shared.Classes;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace Velrevel.shared
{
    /// <summary>
    /// The app's helpers; ComaToDot and DistanceTo serve the shared code too.
    /// </summary>
    public static class TExtensions
    {
        public static bool IsOnline(this Context context)
        {
            var connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
            // ActiveNetworkInfo is null when there is no default network, and the == true
            // comparison turns that null into false.
            return connectivityManager.ActiveNetworkInfo?.IsConnected == true;
        }

        public static void ShowNoInternetDialog(this Activity activity)
        {
            ShowDialog(activity, Resource.String.no_internet);
        }

        public static void ShowNoInternetSyncDialog(this Activity activity)
        {
            ShowDialog(activity, Resource.String.no_internet_sync);
        }

        public static void ShowLocationServicesDisabledDialog(this Activity activity)
        {
            // Because an action is given, the positive button opens the system location settings
            // and ShowDialog also adds a cancel button.
            ShowDialog(activity, Resource.String.location_disabled, Resource.String.settings,
                () => activity.StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings)));
        }

        public static void ShowGooglePlayServicesIsntInstalledDialog(this Activity activity)
        {
            ShowDialog(activity, Resource.String.play_services_missing);
        }

        /// <summary>
        /// Callers may be on another thread, so the dialog is built on the UI thread; an action
        /// gets a cancel button beside it.
        /// </summary>
        private static void ShowDialog(Activity activity, int messageId, int buttonId = Resource.String.ok, Action action = null)
        {
            activity.RunOnUiThread(() =>
            {
                try
                {
                    // A dialog shown for an activity that is finishing can fail on its window
                    // token, so nothing is shown then.
                    if (activity.IsFinishing)
                    {
                        return;
                    }
                    // Without an action, the positive button only dismisses the dialog, since the
                    // handler invokes nothing.
                    var builder = new AlertDialog.Builder(activity).SetMessage(messageId).SetPositiveButton(buttonId, (s, e) => action?.Invoke());
                    if (action != null)
                    {
                        builder.SetNegativeButton(Resource.String.cancel, (s, e) => { });
                    }
                    builder.Show();
                }
                catch (Exception ex)
                {
                    // A failure to build or show the dialog is logged with the message resource id
                    // and swallowed, so it never reaches the UI thread loop.
                    GAService.GetGASInstance().TrackAppException("ShowDialog " + messageId, ex);
                }
            });
        }

        public static void HideKeyboard(this Activity activity)
        {
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(activity.CurrentFocus?.WindowToken, HideSoftInputFlags.None);
        }

        public static void SimpleSnackbar(this View view, int stringResId)
        {
            Snackbar.Make(view, stringResId, Snackbar.LengthLong).Show();
        }

        public static void SimpleSnackbar(this View view, string text)
        {
            Snackbar.Make(view, text, Snackbar.LengthLong).Show();
        }

        public static bool IsAValidEmail(this string s)
        {
            return s != null && Regex.IsMatch(s, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }

        /// <summary>
        /// "+380" and at most nine more digits; true only when that differs from s.
        /// </summary>
        public static bool NeedsToChangeAsAPhoneNumberMask(this string s, out string formattedText)
        {
            // Every non-digit is dropped, so spaces, dashes and the typed plus sign are ignored. A
            // null s throws here.
            var digits = new string(s.Where(char.IsDigit).ToArray());
            // A leading 380 is stripped. Digits that are a prefix of 380 ("", "3" or "38") count
            // as the country code still being typed and are dropped. Anything else is kept as the
            // local part. For example, "+38 0" gives "" and "380501234567" gives "501234567".
            digits = digits.StartsWith("380") ? digits.Substring(3) : "380".StartsWith(digits) ? "" : digits;
            // The local part is cut to nine digits. "0671234567" does not start with 380, so it is
            // kept whole and then cut to "067123456", giving "+380067123456".
            formattedText = "+380" + digits.Substring(0, Math.Min(digits.Length, 9));
            // True tells the caller to replace the text. "+380" itself returns false, while "+38"
            // returns true with "+380".
            return formattedText != s;
        }

        public static ISpanned FromHtml(this string html)
        {
            return Html.FromHtml(html);
        }

        public static string ComaToDot(this string s)
        {
            return s.Replace(',', '.');
        }

        /// <summary>
        /// Metres along the Earth's surface; a missing point is farther than any other.
        /// </summary>
        public static double DistanceTo(this LatLng from, LatLng to)
        {
            if (to == null)
            {
                return double.MaxValue;
            }
            double radiansPerDegree = Math.PI / 180;
            // This is the haversine formula on a sphere of radius 6371000 m: a is the squared
            // half-chord, and 2R·asin(√a) is the arc length. For example, one degree of latitude
            // gives about 111195 m. from must not be null.
            double a = Math.Pow(Math.Sin((to.Latitude - from.Latitude) * radiansPerDegree / 2), 2) +
                       Math.Cos(from.Latitude * radiansPerDegree) * Math.Cos(to.Latitude * radiansPerDegree) * Math.Pow(Math.Sin((to.Longitude - from.Longitude) * radiansPerDegree / 2), 2);
            return 2 * 6371000 * Math.Asin(Math.Sqrt(a));
        }

        public static string DistanceStringRepresentation(this double metres, string kilometers, string meters)
        {
            // Below 1000 m the value is rounded to whole metres. From 1000 up it is kilometres
            // with at most one decimal, whose mark follows the current culture. For example, 456.4
            // gives "456" plus the meters text, and 1234 gives "1.2" plus the kilometers text.
            return metres < 1000 ? $"{Math.Round(metres)} {meters}" : $"{metres / 1000:0.#} {kilometers}";
        }

        /// <summary>
        /// The number of different goods in all the pharmacies.
        /// </summary>
        public static int RestsCount(this Dictionary<Pharmacy, List<Rest>> pharmaciesAndRests)
        {
            // Goods are counted by PharmacyGood.Code, so a code found in several pharmacies or
            // rests counts once. An empty dictionary gives 0.
            return pharmaciesAndRests.Values.SelectMany(rests => rests).Select(rest => rest.PharmacyGood.Code).Distinct().Count();
        }

        public static Enums.Declension GetDeclension(this int n)
        {
            if (n % 10 == 1 && n % 100 != 11)
            {
                return Enums.Declension.Nominativ;
            }
            // A number ending in 1 but not 11 gives Nominativ (1, 21, 101). One ending in 2–4 but
            // not 12–14 gives Genetiv (2, 23, 104). Everything else gives Plural (0, 5, 11, 12,
            // 25). Negative numbers always give Plural, because C# remainders keep the sign of n.
            return n % 10 >= 2 && n % 10 <= 4 && (n % 100 < 12 || n % 100 > 14) ? Enums.Declension.Genetiv : Enums.Declension.Plural;
        }

        /// <summary>
        /// The logged-in user's id; otherwise an id made once for this device and kept under
        /// "userIDGuid" (logging in removes it).
        /// </summary>
        public static string GetUserId(this ISharedPreferences pref)
        {
            // A saved profile takes precedence over the device id.
            var userProfile = UserProfile.Load(pref);
            if (userProfile != null)
            {
                return userProfile.Id;
            }
            var id = pref.GetString("userIDGuid", null);
            if (id == null)
            {
                id = Guid.NewGuid().ToString();
                // Apply writes to disk in the background but updates the in-memory preferences at
                // once, so a later call reads the same id.
                pref.Edit().PutString("userIDGuid", id).Apply();
            }
            return id;
        }

        public static Cart GetCart(this ISharedPreferences pref)
        {
            // With no saved cart, the "{}" default deserializes to a Cart made by its constructor
            // with no properties set, not to null.
            return JsonConvert.DeserializeObject<Cart>(pref.GetString("cart", "{}"));
        }

        /// <summary>
        /// "uk" or "ru", as the JSON parsers choose the language.
        /// </summary>
        public static string GetLanguage(this Context context)
        {
            // Any culture other than Ukrainian, English included, gives "ru".
            return CrossMultilingual.Current.CurrentCultureInfo.TwoLetterISOLanguageName == "uk" ? "uk" : "ru";
        }

        /// <summary>
        /// Today's state of the pharmacy. The strings count by position, as the pharmacies list
        /// passes them: round the clock, day off, open now, closed, opens, at, the days from Monday,
        /// tomorrow.
        /// </summary>
        public static void SetSchedule(this TextView textView, Pharmacy pharmacy, string roundTheClock, string dayOff, string isOpened, string isClosed, string willOpen, string at, string[] days, string tomorrow)
        {
            var schedule = pharmacy.ScheduleValue;
            // The checks run in order: round the clock, then day off, then open now. Only a closed
            // pharmacy asks WillOpenAt for the next opening.
            if (schedule.RoundTheClock)
            {
                textView.Text = roundTheClock;
            }
            else if (schedule.DayOff)
            {
                textView.Text = dayOff;
            }
            else if (schedule.IsOpened())
            {
                textView.Text = isOpened + " " + schedule.CurrentDayHours();
            }
            else
            {
                var time = schedule.WillOpenAt(out int day);
                // DayOfWeek counts Sunday as 0. Adding 6 modulo 7 makes Monday 0 and Sunday 6,
                // matching the days array: Sunday gives (0+6)%7 = 6 and Monday gives (1+6)%7 = 0.
                var today = ((int)DateTime.Now.DayOfWeek + 6) % 7;
                // Opening later today adds no day word, the next day adds the tomorrow text, and
                // any other day adds its name from days. For example, on Sunday (6) an opening on
                // day 0 gives tomorrow, since (6+1)%7 = 0.
                var when = day == today ? "" : (day == (today + 1) % 7 ? tomorrow : days[day]) + " ";
                // An empty time leaves only the closed text. Otherwise the result reads isClosed,
                // ", ", willOpen, the day word, at and the time.
                textView.Text = isClosed + (time.Length == 0 ? "" : ", " + willOpen + " " + when + at + " " + time);
            }
        }

        public static void SetBadgeCount(this Context context, LayerDrawable icon, int count)
        {
            // An existing badge in the ic_badge layer is reused; otherwise a new one is made. The
            // icon's layer list must already have an ic_badge layer for the badge to be placed.
            var badge = icon.FindDrawableByLayerId(Resource.Id.ic_badge) as BadgeDrawable ?? new BadgeDrawable(context);
            badge.SetCount(count);
            // Mutate gives this icon its own drawable state, so the badge change does not reach
            // other users of the same drawable resource.
            icon.Mutate();
            icon.SetDrawableByLayerId(Resource.Id.ic_badge, badge);
        }

        public static Bitmap BitmapFromXmlResource(this Context context, int drawableResId)
        {
            var drawable = ContextCompat.GetDrawable(context, drawableResId);
            // The bitmap takes the drawable's intrinsic size. A drawable without one, such as a
            // plain colour reporting -1, makes CreateBitmap throw.
            var bitmap = Bitmap.CreateBitmap(drawable.IntrinsicWidth, drawable.IntrinsicHeight, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            drawable.SetBounds(0, 0, canvas.Width, canvas.Height);
            drawable.Draw(canvas);
            return bitmap;
        }

        public static bool AreLocationServicesEnabled(this Context context)
        {
            var locationManager = (LocationManager)context.GetSystemService(Context.LocationService);
            // Either the GPS or the network provider being enabled is enough.
            return locationManager.IsProviderEnabled(LocationManager.GpsProvider) || locationManager.IsProviderEnabled(LocationManager.NetworkProvider);
        }

        public static bool AreGooglePlayServicesInstalled(this Context context)
        {
            // Any status other than Success counts as not installed, including one the user could
            // fix by updating.
            return GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(context) == ConnectionResult.Success;
        }

        public static int ProductsCount(this ReserveInfo reserve)
        {
            return reserve.Details.Sum(d => d.Quantity);
        }

        public static double TotalReservePrice(this ReserveInfo reserve)
        {
            return reserve.Details.Sum(d => d.PriceValue * d.Quantity);
        }

        public static float SpToPx(float value, Context context)
        {
            // The conversion uses the display's scaled density, which includes the user's font
            // size setting. For example, 14 sp at density 2 and font scale 1 gives 28 px.
            return TypedValue.ApplyDimension(ComplexUnitType.Sp, value, context.Resources.DisplayMetrics);
        }

        /// <summary>
        /// Puts the entries of target in the key order of order.
        /// </summary>
        public static void OrderDictionaryAsDictionary<TKey, TValue>(ref Dictionary<TKey, TValue> target, Dictionary<TKey, TValue> order)
        {
            // The local copy is needed because a ref parameter cannot be used inside a lambda.
            var dictionary = target;
            // Keys only in order are skipped, and keys only in target are dropped. The order comes
            // from Dictionary keeping insertion order when nothing has been removed, which is an
            // implementation detail of Dictionary, not a documented guarantee.
            target = order.Keys.Where(dictionary.ContainsKey).ToDictionary(key => key, key => dictionary[key]);
        }

        /// <summary>
        /// Moves the entries whose keys are in first to the front, keeping the order otherwise.
        /// </summary>
        public static void OrderDictionaryWithPharmaciesFirst<TKey, TValue>(ref Dictionary<TKey, TValue> target, HashSet<TKey> first)
        {
            // OrderBy is stable and false sorts before true, so keys in first come first and each
            // part keeps its order. For example, keys A, B, C with first {C} give C, A, B. The ref
            // receives a new dictionary; other references to the old one see no change.
            target = target.OrderBy(pair => !first.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        /// <summary>
        /// Fetches one instruction per instruction group and stores it under the id of every dosage
        /// of the group. A failure leaves that group's entries as they were and throws nothing.
        /// </summary>
        public static async Task UpdateSavedInstructionsFromDosagesAsync(Activity activity, Dictionary<int, Instruction> savedInstructions, List<Dosage> dosages)
        {
            // Grouping by InstructionGroup means one request per group. The groups are fetched one
            // after another, not in parallel.
            foreach (var group in dosages.GroupBy(d => d.InstructionGroup))
            {
                try
                {
                    // The first dosage of the group supplies both the id for the request and the
                    // title for the parser.
                    var dosage = group.First();
                    var json = await AndroidUrlBuilder.FetchWebRequestAsync(activity, VelrevelUrlBuilder.Instruction(dosage.DosageId));
                    var instruction = JsonTo.JsonToInstruction(json, dosage.DosageTitle, out _);
                    if (instruction != null)
                    {
                        foreach (var d in group)
                        {
                            // The same Instruction object is stored for every dosage of the group,
                            // so a change made through one id shows through all of them.
                            savedInstructions[d.DosageId] = instruction;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Each group is logged and skipped on its own, so the loop goes on to the
                    // remaining groups.
                    GAService.GetGASInstance().TrackAppException("UpdateSavedInstructionsFromDosagesAsync", ex);
                }
            }
        }
    }
}
