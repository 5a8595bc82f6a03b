/*
 * Starting screen of the app. It writes the preference defaults and applies the stored language to
 * the Java locale, the .NET culture and the resources. Only then does it call base.OnCreate and
 * start NewestMainActivity. NoHistory keeps it off the back stack.
 */
using System.Globalization;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Net;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Velrevel.droid.Activities;
using Velrevel.droid.Classes;
using Velrevel.shared;
using Velrevel.shared.Classes;
using Java.Util;
using Plugin.Multilingual;

namespace Velrevel.droid
{
	[Activity(Theme = "@style/MainTheme.Splash", MainLauncher = true, NoHistory = true)]
    public class SplashActivity : AppCompatActivity
    {
		#region -------------- Overrided methods --------------
		protected override void OnCreate(Bundle savedInstanceState)
		{
            // With false, defaults from the XML are written only if they were never applied
            // before, so user choices are kept.
            PreferenceManager.SetDefaultValues(this, Resource.Xml.Preferences, false);           

            Java.Util.Locale locale;
            // Falls back to the device locale string if langList is missing. Any value but "uk_UA"
            // then resolves to Russian.
            var langList = PreferenceManager.GetDefaultSharedPreferences(this).GetString("langList", Resources.Configuration.Locale.ToString());
            switch (langList)
            {
                case "uk_UA":
                    locale = new Java.Util.Locale("uk", "UA");
					CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo("uk");
                    break;
                default:
                    locale = new Java.Util.Locale("ru", "RU");
					CrossMultilingual.Current.CurrentCultureInfo = new CultureInfo("ru");					
                    break;
            }

			var config = new Android.Content.Res.Configuration();
			config.Locale = locale;
			Java.Util.Locale.Default = locale;
			BaseContext.Resources.UpdateConfiguration(config,BaseContext.Resources.DisplayMetrics);

            // Runs after the configuration update, so this activity is created under the chosen
            // locale.
            base.OnCreate(savedInstanceState);

            StartActivity(new Intent(this, typeof(NewestMainActivity)));
		}
		#endregion
    }
}
