/*
 * Hosts the preferences fragment and reacts to its changes while the screen is in front: the
 * listener copies some values into the "restoreState" store, refreshes each preference summary,
 * reports the change to GAService, and puts results into one shared Intent. OnCreate records the
 * starting locale and auto-update flag. OnBackPressed compares the current values with them to
 * choose one of three exits: a restart dialog, a result that asks for an immediate location
 * update, or a plain return.
 */
using System;
using System.CodeDom.Compiler;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Preferences;
using Android.Widget;
using Velrevel.droid.Classes;
using Velrevel.droid.Fragments;
using Velrevel.shared;
using Velrevel.shared.Classes;
using Newtonsoft.Json.Linq;
using Java.Util;
using Plugin.Multilingual;
using Newtonsoft.Json;
using FFImageLoading;
using Android.Content.PM;
using Android.Content.Res;
using System.Globalization;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Support.V7.App;

namespace Velrevel.droid.Activities 	
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class SettingsActivity : DefaultTActivity, ISharedPreferencesOnSharedPreferenceChangeListener    {

        /// <summary>
        /// Set in OnCreate, either to a new fragment or to the one restored into
        /// fragment_container; the listener reads every preference through it.
        /// </summary>
        private SettingsFragment _preferenceFragment;        
        /// <summary>
        /// Locale string at creation. OnBackPressed compares it with the current locale, which the
        /// langList branch changes through UpdateConfiguration.
        /// </summary>
        private string _startingLocale; 
        /// <summary>
        /// Read with the same default (true) as in OnBackPressed, so a missing key counts as on in
        /// both places.
        /// </summary>
        private bool _startingAutoupdateLocation;

        protected override void OnCreate(Bundle bundle) {
            base.OnCreate(bundle);
			SetContentView(Resource.Layout.TSettingsActivityLayout);
            GAService.GetGASInstance().TrackAppPage("Settings");
            SetUpToolbar(Resource.String.settings);

            _startingLocale = Resources.Configuration.Locale.ToString();
            var pref        = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
			_startingAutoupdateLocation = pref.GetBoolean("autoupdateLocation", true);
            // CommitAllowingStateLoss avoids an exception if the state was already saved. A
            // recreated activity gets its fragment back from the saved state.
            if (bundle == null)
                FragmentManager.BeginTransaction().Add(Resource.Id.fragment_container, _preferenceFragment = new SettingsFragment()).CommitAllowingStateLoss();
            else
                _preferenceFragment = (SettingsFragment)FragmentManager.FindFragmentById(Resource.Id.fragment_container);
        }
        #region ------------ AppCompatActivity life cycle ------------
        /// <summary>
        /// The listener is registered only between OnResume and OnPause, so changes are handled
        /// only while this screen is visible.
        /// </summary>
        protected override void OnResume()
		{
			base.OnResume();
			PreferenceManager.GetDefaultSharedPreferences(this).RegisterOnSharedPreferenceChangeListener(this);			
		}
		protected override void OnPause()
		{
			base.OnPause();
			PreferenceManager.GetDefaultSharedPreferences(this).UnregisterOnSharedPreferenceChangeListener(this);
		}
        public override void OnBackPressed()
        {            
            var pref = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
            // The locale check comes first. If the language and the auto-update switch both
            // changed, only the restart dialog is shown.
            if(_startingLocale != Resources.Configuration.Locale.ToString()) {
                ShowRestartDialog();
            }
			else if (!_startingAutoupdateLocation && pref.GetBoolean("autoupdateLocation", true)) {
				var editor = pref.Edit();
				// A new Region is written through the same editor, so it lands in one Apply
				// together with the flags below.
				new Region().Save(editor);
				editor.PutBoolean("firstTimeOnPharmacies", true);
				editor.PutString("updateTime", "07.06.202012:00");
				editor.Apply();
				// The caller receives regionHasChanged=false and autoUpdateNow=true. Any extras
				// set earlier, such as mapType, stay in the same Intent.
				_sendResultIntent.PutExtra("regionHasChanged", false);
				_sendResultIntent.PutExtra("autoUpdateNow", true);
				SetResult(Result.Ok, _sendResultIntent);
				base.OnBackPressed();
			}
            else {
                base.OnBackPressed();
            }
        }
        #endregion
        #region -------------- SharedPreferences.IOnSharedPreferenceChangeListener implementation --------------
        public void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key) {
            switch (key){
                case "langList":
                    Java.Util.Locale locale;
                    // Only "uk_UA" selects Ukrainian. Every other value, including "ru_RU" or an
                    // unknown string, falls to Russian.
                    switch (_preferenceFragment.LangPref.Value) {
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
                    // The locale is set in three places: the .NET culture for CrossMultilingual,
                    // the Java default locale, and the resource configuration.
                    Java.Util.Locale.Default = locale;
                    // Views already on screen keep their text. On back, the changed locale string
                    // triggers the restart dialog.
                    BaseContext.Resources.UpdateConfiguration(config, BaseContext.Resources.DisplayMetrics);
                    _preferenceFragment.LangPref.Summary = _preferenceFragment.LangPref.Entry;
                    GAService.GetGASInstance().TrackAppEvent(shared.GAEventCategory.ChangeLanguage, _preferenceFragment.LangPref.Value);
                break;
                case "mapTypeList":
					// The result is sent at once. The last map type chosen is the one that stays
					// in the Intent.
					_sendResultIntent.PutExtra("mapType", _preferenceFragment.MapTypePref.Value);
					SetResult(Result.Ok, _sendResultIntent);
                    _preferenceFragment.MapTypePref.Summary = _preferenceFragment.MapTypePref.Entry;
                    GAService.GetGASInstance().TrackAppEvent(shared.GAEventCategory.MapType, _preferenceFragment.MapTypePref.Value);
                break;
                case "autoupdateLocationSwitch":
					// Either position is stored in "autoupdateLocation"; turning the switch on
					// also needs location services.
					if (!_preferenceFragment.AutoupdateLocationPref.Checked || this.AreLocationServicesEnabled()) {
						var autoupdateLocationEditor = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).Edit();
						autoupdateLocationEditor.PutBoolean("autoupdateLocation", _preferenceFragment.AutoupdateLocationPref.Checked);
						autoupdateLocationEditor.Apply();
						_preferenceFragment.AutoupdateLocationPref.Summary = (_preferenceFragment.AutoupdateLocationPref.Checked ? Resources.GetString(Resource.String.onStatus) : Resources.GetString(Resource.String.offStatus));
					} else {
						// If location services are off, the switch is reset. That fires this
						// handler again with Checked false, which stores it as off.
						_preferenceFragment.AutoupdateLocationPref.Checked = false;
						this.ShowLocationServicesDisabledDialog();
					}
				break;
                case "saveLastList":
                    var saveLastEditor = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).Edit();
                    // The list values must be integer strings; int.Parse throws on anything else.
                    saveLastEditor.PutInt("saveLast", int.Parse(_preferenceFragment.SaveLastPref.Value));
                    saveLastEditor.Apply();
                    _preferenceFragment.SaveLastPref.Summary = _preferenceFragment.SaveLastPref.Entry;
                    GAService.GetGASInstance().TrackAppEvent(shared.GAEventCategory.SaveLast, _preferenceFragment.SaveLastPref.Value);
                break;
				case "pharmacyViewSwitch":
					// Checked maps to "map" and unchecked to "list". The same string is stored and
					// sent to GAService.
					var state = _preferenceFragment.PharmaciesViewPref.Checked ? "map" : "list";
					var pharmaciesViewTypeEditor = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).Edit();
					pharmaciesViewTypeEditor.PutString("pharmaciesViewType", state);
					pharmaciesViewTypeEditor.Apply();
					_preferenceFragment.PharmaciesViewPref.Summary = _preferenceFragment.PharmaciesViewPref.Checked ? Resources.GetString(Resource.String.mapView) : Resources.GetString(Resource.String.listView);
					GAService.GetGASInstance().TrackAppEvent(shared.GAEventCategory.PharmaciesViewType, state);
				break;
            }
        }
        #endregion
        #region -------------- Inner methods --------------
        /// <summary>
        /// Shown on the UI thread. Only its OK button finishes the back navigation. If building or
        /// showing the dialog throws, the exception goes to GAService.
        /// </summary>
        private void ShowRestartDialog()
        {            
            this.RunOnUiThread(()=> {
                try {
                    var builder = new Android.Support.V7.App.AlertDialog.Builder(this , Resource.Style.AppCompatAlertDialogStyle);
                    builder.SetMessage(Resources.GetString(Resource.String.restart_message));
                    builder.SetPositiveButton("OK", (c, d) => { base.OnBackPressed(); });
                    builder.Show();
                } catch(Exception ex) {
                    GAService.GetGASInstance().TrackAppException("restartDialog" , ex);
                }
            });
        }
		/// <summary>
		/// One Intent per activity instance, shared by the listener and OnBackPressed, so extras
		/// from several changes add up in it.
		/// </summary>
		private Intent _sendResultIntent = new Intent();
		#endregion
    }
}
