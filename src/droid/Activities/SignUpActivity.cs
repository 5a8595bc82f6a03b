/*
 * Registers a user by email. The button validates the address, builds an authorize URL, fetches
 * and parses a UserProfile, and saves it to "restoreState" before opening the profile screen. Each
 * failure stops at a snackbar or the no-internet dialog and is logged.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Velrevel.droid.Classes;
using Velrevel.shared;
using Velrevel.shared.Classes;

namespace Velrevel.droid.Activities
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait)]
	public class SignUpActivity : DefaultTActivity
	{
		#region -------------- Overrided methods --------------
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.TSignUpActivityLayout);
			GAService.GetGASInstance().TrackAppPage("Sign Up");
			SetUpToolbar(Resource.String.sign_up);

			var mainLayout = FindViewById<LinearLayout>(Resource.Id.main_layout);
			var emailEditText = FindViewById<EditText>(Resource.Id.email);
			var password = FindViewById<EditText>(Resource.Id.pass);
			FindViewById<Button>(Resource.Id.SignUp).Click += async (c , d) =>
			{ 				
				TExtensions.HideKeyboard(this);
				var email = emailEditText.Text;
				if (email.IsAValidEmail()) {
					var pref     = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
					var phoneNum = pref.GetString("phoneNumber", "+380");
					// A stored number is sent only if it is exactly 13 characters. The default
					// "+380" has length 4, so without a saved number the overload without a phone
					// is used.
					var url      = phoneNum.Length == 13 ? VelrevelUrlBuilder.AuthorizeEmail(email, password.Text, phoneNum, true) :
																				VelrevelUrlBuilder.AuthorizeEmail(email, password.Text, true);
					UserProfile userProfile = null;
					try 						{
						userProfile = JsonTo.JsonToUserProfile(
							await AndroidUrlBuilder.FetchWebRequestAsync(this, url, pref.GetUserId()));
						}
					catch(TException exception) 						{
						mainLayout.SimpleSnackbar(exception.Message);
						return;						}
					catch (System.Net.WebException exception) 						{
						this.ShowNoInternetDialog();
                                GAService.GetGASInstance().TrackAppException($"Sign Up {exception.Status.ToString()}", exception);													return;						}
					catch(Exception ex) 						{
						this.ShowNoInternetDialog();		
						   GAService.GetGASInstance().TrackAppException("Sign Up", ex);		   
						   return;
					}						if (userProfile != null) {
						var editor = pref.Edit();
						userProfile.Save(editor);
						// Saves the phone number from the server so later requests send it through
						// the 13-character branch.
						editor.PutString("phoneNumber", userProfile.Phone);
						editor.Apply();
						GAService.GetGASInstance().TrackAppEvent(GAEventCategory.SignUp, " ");
						StartActivity(new Intent(this, typeof(UserProfileActivity)));
						// Finishing removes sign-up from the back stack, so Back from the profile
						// does not return here.
						Finish();
					} else {
						mainLayout.SimpleSnackbar(Resource.String.error_registration);
						GAService.GetGASInstance().TrackAppEvent(shared.GAEventCategory.EmailLogIn, "registrationError");
					}
				} else {
					mainLayout.SimpleSnackbar(Resource.String.not_valid_email);
				}
			};
			var termsTV = FindViewById<TextView>(Resource.Id.termsTV);
			// The two halves get different font colors through HTML, converted by the FromHtml
			// extension.
			termsTV.TextFormatted = ("<font color=#888888>" + Resources.GetString(Resource.String.terms_1) + "</font> <font color=#0000EE>" + Resources.GetString(Resource.String.terms_2) + "</font>").FromHtml();
			termsTV.Click += (c , d) => 			{
				StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://pharmacy-finder.example/term/")));
			};
		}
		#endregion
	}
}
