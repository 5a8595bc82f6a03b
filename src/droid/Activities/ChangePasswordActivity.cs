/*
 * Changes the user's password from a three-field form. The save button checks, in order,
 * connectivity, that no field is blank and that the two new entries match. It then sends the old
 * and new password with the stored user id. A TException from handling the reply shows its
 * message, and any other exception is logged and shows a generic message. Only a reply that throws
 * nothing shows a confirmation and closes the screen.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Widget;
using Velrevel.droid.Classes;
using Velrevel.shared;
using System;

namespace Velrevel.droid.Activities
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class ChangePasswordActivity : DefaultTActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ActivityChangePass);

            //GA START
            GAService.GetGASInstance().TrackAppPage("Change Password");
            //GA END

            SetUpToolbar(Resource.String.StringChangePass);
            var mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);
            var oldPassword = FindViewById<EditText>(Resource.Id.editTextOldPassword);
            var newPassword = FindViewById<EditText>(Resource.Id.editTextNewPassword);
            var repeatPassword = FindViewById<EditText>(Resource.Id.editTextRepeatPassword);

            FindViewById<Button>(Resource.Id.buttonSave).Click += async (sender, args) => {
                // Runs before any check, so the keyboard closes on every press, whether or not
                // saving goes ahead.
                this.HideKeyboard();

                if (!this.IsOnline())
                {
                    this.ShowNoInternetDialog();
                    return;
                }

                // Whitespace-only entries count as empty; the text itself is sent untrimmed.
                if (string.IsNullOrWhiteSpace(oldPassword.Text) || string.IsNullOrWhiteSpace(newPassword.Text) || string.IsNullOrWhiteSpace(repeatPassword.Text))
                {
                    mainLayout.SimpleSnackbar(Resource.String.StringFillInTheFields);
                    return;
                }
                // Exact, case-sensitive comparison, so "Abc" and "abc" do not match.
                if (newPassword.Text != repeatPassword.Text)
                {
                    mainLayout.SimpleSnackbar(Resource.String.StringsPasswordDontMatch);
                    return;
                }

                // Supplies the stored user id passed along with the request.
                var globalAppSettings = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);

                try
                {
                    var url = VelrevelUrlBuilder.ChangePassword(oldPassword.Text, newPassword.Text);
                    var json = await AndroidUrlBuilder.FetchWebRequestAsync(this, url, globalAppSettings.GetUserId());
                    // The return value is discarded; success here means only that neither the
                    // request nor this call threw.
                    JsonTo.JsonToError(json);
                }
                catch (TException tex)
                {
                    mainLayout.SimpleSnackbar(tex.Message);
                    return;
                }
                catch (System.Exception ex)
                {
                    //GA START
                    GAService.GetGASInstance().TrackAppException("ChangePassword", ex);
                    //GA END

                    mainLayout.SimpleSnackbar(Resource.String.StringsTechiscalErrorTryLater);
                    return;
                }


                Toast.MakeText(this, Resource.String.StringsPasswordUpdated, ToastLength.Short).Show();

                //GA START
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.ChangePassword, " ");
                //GA END

                OnBackPressed();
            };
        }
    }
}
