/*
 * Loads the signed-in user's profile from the server, shows name, email and phone in editable
 * fields, and sends back only the fields the user changed. The user id stored in the
 * "restoreState" preferences authenticates both requests. The same preferences receive the profile
 * after loading and again after a successful save. A name change is returned to the calling
 * activity as a result before this screen closes.
 */
using System;
using System.Json;
using System.Net;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Text;
using Android.Widget;
using Velrevel.shared;
using Velrevel.shared.Classes;
using Velrevel.droid.Classes;

namespace Velrevel.droid.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class PersonalDataActivity : ProgressBarTActivity
    {
        /// <summary>
        /// Each step that fails hides the progress bar and returns early. A server-side TException
        /// shows its message in a snackbar. Network and other errors show the no-internet dialog
        /// and are reported as exceptions to analytics.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.PersonalData);
            GAService.GetGASInstance().TrackAppPage("Personal Data");
            SetUpToolbar(Resource.String.personal_data);

            _progressBar = FindViewById<RelativeLayout>(Resource.Id.mprogressbar);
            var mainLayout = FindViewById<LinearLayout>(Resource.Id.scroll);
            var name = FindViewById<EditText>(Resource.Id.user_name_p);
            var email = FindViewById<EditText>(Resource.Id.user_email_p);
            var phone = FindViewById<EditText>(Resource.Id.user_phone_p);

            if (!this.IsOnline()) { this.ShowNoInternetDialog(); return; }

            ProgressBarVisibility = true;
            var pref = Android.App.Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
            UserProfile userProfile = null;
            try
            {
                var json = await AndroidUrlBuilder.FetchWebRequestAsync(this, VelrevelUrlBuilder.GetUserData(), pref.GetUserId());
                userProfile = JsonTo.JsonToUserProfile(json);
            }
            catch (TException e)//че-то прям с сервера
            {
                mainLayout.SimpleSnackbar(e.Message);
                ProgressBarVisibility = false;
                return;
            }
            catch (WebException w)
            {
                ProgressBarVisibility = false;
                this.ShowNoInternetDialog();
                GAService.GetGASInstance().TrackAppException("Personal Data " + w.Status.ToString(), w);
                return;
            }
            catch (Exception e)
            {
                ProgressBarVisibility = false;
                this.ShowNoInternetDialog();
                GAService.GetGASInstance().TrackAppException("Personal Data", e);
                return;
            }
            // A null profile is treated as an authorization failure: the user sees "not found" and
            // an analytics event is sent, with no exception.
            if (userProfile == null)
            {
                mainLayout.SimpleSnackbar(Resource.String.user_not_found);
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.UserData, "authorization error");
                ProgressBarVisibility = false;
                return;
            }
            // The editor is kept in the closure and reused by the save handler. The phone is also
            // stored under "phoneNumber" separately from Save.
            var edit = pref.Edit();
            userProfile.Save(edit);
            edit.PutString("phoneNumber", userProfile.Phone);
            edit.Apply();
            ProgressBarVisibility = false;

            name.Text = userProfile.Name;
            email.Text = userProfile.Email;
            // An empty or whitespace phone gets the "+380" prefix as a starting value for the
            // mask.
            phone.Text = !string.IsNullOrWhiteSpace(userProfile.Phone) ? userProfile.Phone : "+380";
            phone.TextChanged += (sender, tce) =>
            {
                string s = tce.Text.ToString();
                EditText editText = (EditText)sender;
                string formattedText;
                // Setting Text inside TextChanged raises the event again. The helper only asks for
                // a rewrite when the text differs from its mask, so the nested call makes no
                // change and the loop stops. The caret is moved to the end after the rewrite.
                if (s.NeedsToChangeAsAPhoneNumberMask(out formattedText))//иначе будет стукаться само в себя и эдедт глючить будет
                {
                    editText.Text = formattedText;
                    editText.SetSelection(editText.Text.Length);
                }
                // Exactly 13 characters is treated as a complete number, so the keyboard is
                // hidden.
                if (s.Length == 13)
                    this.HideKeyboard();
            };
            FindViewById<Button>(Resource.Id.save_button).Click += async (c, d) =>
            {
                this.HideKeyboard();
                if (!this.IsOnline()) { this.ShowNoInternetDialog(); return; }

                // A phone only counts as changed at exactly 13 characters. For example, an edited
                // name with a phone of "+38012" sends only ChangeUserName. If nothing qualifies,
                // the handler returns without any request.
                bool changeName = name.Text != userProfile.Name;
                bool changePhone = phone.Text != userProfile.Phone && phone.Text.Length == 13;
                string url;
                if (changeName && changePhone)
                    url = VelrevelUrlBuilder.ChangeUserNameAndPhone(name.Text, phone.Text);
                else if (changeName)
                    url = VelrevelUrlBuilder.ChangeUserName(name.Text);
                else if (changePhone)
                    url = VelrevelUrlBuilder.ChangeUserPhone(phone.Text);
                else
                    return;

                ProgressBarVisibility = true;
                UserProfile savedProfile;
                try
                {
                    // This single general catch also covers WebException.
                    savedProfile = JsonTo.JsonToUserProfile( await AndroidUrlBuilder.FetchWebRequestAsync(this, url, pref.GetUserId()));
                }
                catch (TException e)
                {
                    mainLayout.SimpleSnackbar(e.Message);
                    ProgressBarVisibility = false;
                    return;
                }
                catch (Exception e)
                {
                    ProgressBarVisibility = false;
                    this.ShowNoInternetDialog();
                    GAService.GetGASInstance().TrackAppException("Personal Data save", e);
                    return;
                }
                if (savedProfile == null)
                {
                    mainLayout.SimpleSnackbar(Resource.String.user_not_found);
                    GAService.GetGASInstance().TrackAppEvent(GAEventCategory.UserData, "authorization update error");
                    ProgressBarVisibility = false;
                    return;
                }
                // Replacing userProfile makes later saves compare against the values the server
                // returned.
                userProfile = savedProfile;
                userProfile.Save(edit);
                edit.PutString("phoneNumber", userProfile.Phone);
                edit.Apply();

                // The caller only gets a result intent when the name changed, so it can refresh
                // the displayed name.
                if (changeName)
                {
                    Intent resultIntent = new Intent();
                    resultIntent.PutExtra("changeName", true);
                    resultIntent.PutExtra("name", userProfile.Name);
                    SetResult(Result.Ok, resultIntent);
                }
                ProgressBarVisibility = false;
                Toast.MakeText(this, Resource.String.user_saved, ToastLength.Short).Show();
                // The event label records both flags, for example "True False".
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.UserData, $"{changeName} {changePhone}");
                // Closes this screen after a successful save, passing any result set above.
                OnBackPressed();
            };
            FindViewById<Button>(Resource.Id.resetpass_b).Click += (c, d) => StartActivity(new Intent(this, typeof(ChangePasswordActivity)));
        }
    }
}
