/*
 * Builds the account screen from the user profile saved in the "restoreState" preferences.
 * ShowUser chooses between the logged-out view, which has only the log-in button, and the
 * logged-in view, whose name, e-mail, buttons and reserves list it fills; LogOut removes stored
 * keys and calls ShowUser again. Reserves come from the server through LoadReservesAsync, which
 * replaces the list's adapter on each load. Personal data and settings open for a result, and
 * OnActivityResult tells their answers apart by request code.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Velrevel.droid.Classes;
using Velrevel.droid.Classes.Adapters;
using Velrevel.shared;
using Velrevel.shared.Classes;

namespace Velrevel.droid.Activities
{
    /// <summary>
    /// The user's account: log-in while logged out; name, e-mail, personal data, favourite
    /// pharmacies, reserves and log-out once logged in; settings and sharing in both states.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class UserProfileActivity : ProgressBarTActivity
    {
        /// <summary>
        /// The request codes must differ so that OnActivityResult can tell the personal data answer
        /// from the settings answer.
        /// </summary>
        private const int PersonalDataRequestCode = 2;
        private const int SettingsRequestCode = 3;

        private TextView _userName;
        private RecyclerView _reservesRecyclerView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.UserProfile);
            GAService.GetGASInstance().TrackAppPage("User Profile");
            SetUpToolbar(Resource.String.profile);
            // The base class's overlay must be found before any load sets ProgressBarVisibility.
            _progressBar = FindViewById<RelativeLayout>(Resource.Id.includedProgressBar1);
            _userName = FindViewById<TextView>(Resource.Id.userNameText);
            _reservesRecyclerView = FindViewById<RecyclerView>(Resource.Id.reservesRecyclerView);
            _reservesRecyclerView.SetLayoutManager(new LinearLayoutManager(this));

            FindViewById<Button>(Resource.Id.logInButton).Click += (o, e) =>
            {
                // On success the log-in screen opens a new profile screen, so this one goes.
                StartActivity(new Intent(this, typeof(LogInActivity)));
                Finish();
            };
            FindViewById<Button>(Resource.Id.personalDataButton).Click += (o, e) => StartActivityForResult(new Intent(this, typeof(PersonalDataActivity)), PersonalDataRequestCode);
            FindViewById<Button>(Resource.Id.favoritePharmaciesButton).Click += (o, e) => StartActivity(new Intent(this, typeof(FavoritePharmaciesActivity)));
            FindViewById<Button>(Resource.Id.settingsButton).Click += (o, e) => StartActivityForResult(new Intent(this, typeof(SettingsActivity)), SettingsRequestCode);
            FindViewById<Button>(Resource.Id.shareButton).Click += (o, e) => StartActivity(new Intent(this, typeof(ShareActivity)));
            FindViewById<Button>(Resource.Id.logOutButton).Click += (o, e) => LogOut();

            ShowUser();
        }

        private void ShowUser()
        {
            var user = UserProfile.Load(Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private));
            // Every logged-in control shares one visibility, and the log-in button gets the
            // opposite one.
            var loggedIn = user != null ? ViewStates.Visible : ViewStates.Gone;
            foreach (var id in new[] { Resource.Id.userNameText, Resource.Id.userEmailText, Resource.Id.personalDataButton, Resource.Id.favoritePharmaciesButton, Resource.Id.logOutButton, Resource.Id.reservesRecyclerView })
            {
                FindViewById(id).Visibility = loggedIn;
            }
            FindViewById(Resource.Id.logInButton).Visibility = user == null ? ViewStates.Visible : ViewStates.Gone;
            if (user != null)
            {
                _userName.Text = user.Name;
                FindViewById<TextView>(Resource.Id.userEmailText).Text = user.Email;
                // Each show starts with the actual reserves; the full history loads only on
                // request.
                LoadReservesAsync(VelrevelUrlBuilder.ReserveHistoryType.Actual);
            }
        }

        /// <summary>
        /// The actual reserves come with the last ended ones; "show all" then lists the whole
        /// history.
        /// </summary>
        private async void LoadReservesAsync(string type)
        {
            // When offline, the dialog is shown and the list keeps whatever adapter it had.
            if (!this.IsOnline())
            {
                this.ShowNoInternetDialog();
                return;
            }
            ProgressBarVisibility = true;
            try
            {
                var pref = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
                // The request carries the stored user id, and the JSON answer is turned into
                // reserve infos.
                var reserves = JsonTo.JsonToReservesInfos(await AndroidUrlBuilder.FetchWebRequestAsync(this, VelrevelUrlBuilder.GetReservesHistory(type), pref.GetUserId()));
                // The flag is true only for the actual list, so the history adapter built after
                // "show all" gets false.
                var adapter = new ReservesHistoryRecyclerAdapter(this, reserves, type == VelrevelUrlBuilder.ReserveHistoryType.Actual);
                // "Show all" reruns this method with the History type, which replaces this adapter
                // with a new one.
                adapter.ShowAllClick += (o, e) => LoadReservesAsync(VelrevelUrlBuilder.ReserveHistoryType.History);
                _reservesRecyclerView.SetAdapter(adapter);
            }
            catch (Exception ex)
            {
                // A failed load is only logged, and the previous adapter stays in place.
                GAService.GetGASInstance().TrackAppException("Reserves history", ex);
            }
            // The overlay hides after both success and failure, since the catch block does not
            // return.
            ProgressBarVisibility = false;
        }

        private void LogOut()
        {
            var editor = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).Edit();
            // Only the profile, phone number and favourites keys are removed; any other key in
            // these preferences stays.
            editor.Remove("userProfile");
            editor.Remove("phoneNumber");
            editor.Remove("favoritePharmacies");
            editor.Apply();
            // Redrawing re-reads the profile, so the views follow what is left in storage.
            ShowUser();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // A cancelled screen, or one that returned no intent, changes nothing here.
            if (resultCode != Result.Ok || data == null)
                return;
            // The name is replaced only when the personal data screen reports that it changed.
            if (requestCode == PersonalDataRequestCode && data.GetBooleanExtra("changeName", false))
            {
                _userName.Text = data.GetStringExtra("name");
            }
            else if (requestCode == SettingsRequestCode)
            {
                // The pharmacies screens that opened this one read the settings' result.
                SetResult(resultCode, data);
            }
        }
    }
}
