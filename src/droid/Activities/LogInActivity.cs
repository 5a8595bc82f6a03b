/*
 * Signs a user in by email and password, through Facebook or through Google. It then stores the
 * returned profile and pulls the user's search history and favorite goods before opening the
 * profile screen. All three routes end in AuthorizeUser, and each first picks a phone-bearing
 * address when a full phone number is stored. Facebook results reach OnSuccess, OnCancel or
 * OnError through the callback manager that OnActivityResult feeds, while Google results arrive in
 * that same method under RcSignIn. A separate dialog requests a password reminder for an email and
 * stays open after a failed request.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Auth.Api;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Org.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Velrevel.droid.Classes;
using Velrevel.shared;
using Velrevel.shared.Classes;
using Uri = Android.Net.Uri;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;

namespace Velrevel.droid.Activities
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class LogInActivity : ProgressBarTActivity, IFacebookCallback, GoogleApiClient.IOnConnectionFailedListener
    {
        private LinearLayout _mainLayout;
        private EditText _emailEditText;
        private EditText _password;

        /// <summary>
        /// Holds the wrapper of the reminder dialog's email field while an error is shown on it, so
        /// that the text-changed handler can clear that error.
        /// </summary>
        private TextInputLayout _remindDialogEmailLayout;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_log_in);
            GAService.GetGASInstance().TrackAppPage("Log In");
            SetUpToolbar(Resource.String.log_in);
            _progressBar = FindViewById<RelativeLayout>(Resource.Id.includedProgressBar1);

            #region FacebookSetUp
            // The callback manager is registered with this activity as its IFacebookCallback. It
            // delivers results only when OnActivityResult forwards non-Google request codes to it.
            _facebookCallbackManager = CallbackManagerFactory.Create();
            LoginManager.Instance.RegisterCallback(_facebookCallbackManager, this);
            #endregion

            #region GoogleSetUp
            // The ID token requested here is what HandleGoogleSignInResult later passes to
            // AuthorizeGoogle. An account without a token stops that method before any
            // authorization.
            var signInOptions = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                .RequestIdToken(Resources.GetString(Resource.String.server_client_id))
                .RequestEmail()
                .Build();

            // EnableAutoManage ties the client's connection to this activity's lifecycle and
            // routes connection failures to OnConnectionFailed.
            _googleApiClient = new GoogleApiClient.Builder(this)
                .EnableAutoManage(this, this)
                .AddApi(Auth.GOOGLE_SIGN_IN_API, signInOptions)
                .AddScope(new Scope("profile"))
                .Build();
            #endregion

            var facebookLoginButton = FindViewById<Button>(Resource.Id.logInFacebook);
            facebookLoginButton.SetCompoundDrawablesWithIntrinsicBounds(ContextCompat.GetDrawable(this, Resource.Drawable.vector_sign_up_fb), null, null, null);
            // Both social buttons check connectivity first, so the external sign-in flow is not
            // started while offline.
            facebookLoginButton.Click += (sender, e) =>
            {
                if (this.IsOnline())
                {
                    FacebookSignIn();
                }
                else
                {
                    this.ShowNoInternetDialog();
                }
            };

            var googleLoginButton = FindViewById<Button>(Resource.Id.logInGoogle);
            googleLoginButton.SetCompoundDrawablesWithIntrinsicBounds(ContextCompat.GetDrawable(this, Resource.Drawable.vector_sign_up_gplu), null, null, null);
            googleLoginButton.Click += (sender, e) =>
            {
                if (this.IsOnline())
                {
                    GoogleSignIn();
                }
                else
                {
                    this.ShowNoInternetDialog();
                }
            };

            _mainLayout = FindViewById<LinearLayout>(Resource.Id.mainLayout);
            _emailEditText = FindViewById<EditText>(Resource.Id.emailEditText);
            _password = FindViewById<EditText>(Resource.Id.password);
            var logInButton = FindViewById<Button>(Resource.Id.logInButton);
            logInButton.Click += async (sender, e) =>
            {
                // The keyboard is hidden before the online check, so it also goes away when the
                // no-connection dialog appears.
                this.HideKeyboard();
                if (this.IsOnline())
                {
                    await LogInUser();
                }
                else
                {
                    this.ShowNoInternetDialog();
                }
            };

            var forgetPasswordTextView = FindViewById<TextView>(Resource.Id.forgetPasswordTextView);
            forgetPasswordTextView.Click += (sender, e) => RemindPasswordDialog();

            var signUpTextView = FindViewById<TextView>(Resource.Id.signUpTextView);
            signUpTextView.Click += (sender, e) =>
            {
                StartActivity(new Intent(this, typeof(SignUpActivity)));
                // Finishing here means that going back from sign-up does not return to this
                // screen.
                this.Finish();
            };

            var termsOfUseTextView = FindViewById<TextView>(Resource.Id.termsOfUseTextView);
            termsOfUseTextView.Click += (sender, args) =>
            {
                var url = "https://velrevel.example/term/";
                StartActivity(new Intent(Intent.ActionView, Uri.Parse(url)));
            };
        }

        /// <summary>
        /// The email is checked locally first; an invalid one only shows a snackbar and sends
        /// nothing. A stored phone number of exactly 13 characters is passed along. The default
        /// "+380" has 4 characters, so when no number is stored the phone-less overload is used.
        /// </summary>
        private async Task LogInUser()
        {
            var email = _emailEditText.Text;
            if (email.IsAValidEmail())
            {
                var phone = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).GetString("phoneNumber", "+380");
                var authorizeUrl = phone.Length == 13
                    ? VelrevelUrlBuilder.AuthorizeEmail(email, _password.Text, phone, false)
                    : VelrevelUrlBuilder.AuthorizeEmail(email, _password.Text, false);

                await AuthorizeUser(authorizeUrl, GAEventCategory.EmailLogIn);
            }
            else
            {
                _mainLayout.SimpleSnackbar(Resource.String.incorrect_email_format);
            }
        }

        /// <summary>
        /// The shared end of all sign-in routes: it fetches the profile for the given address and,
        /// on success, saves it, syncs data and moves on. Each early return after the progress bar
        /// is shown also hides it again. The offline check runs before the bar appears.
        /// </summary>
        private async Task AuthorizeUser(string urlAuthorize, string logInEvent)
        {
            if (!this.IsOnline())
            {
                this.ShowNoInternetDialog();
                return;
            }

            ProgressBarVisibility = true;

            var pref = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private);
            UserProfile loginUser = null;
            try
            {
                var loginResponse = await AndroidUrlBuilder.FetchWebRequestAsync(this, urlAuthorize, pref.GetUserId());
                loginUser = JsonTo.JsonToUserProfile(loginResponse);
            }
            catch (TException tEx)
            {
                // A TException's message is shown to the user as it is and is not tracked, unlike
                // the other failures below.
                _mainLayout.SimpleSnackbar(tEx.Message);
                ProgressBarVisibility = false;
                return;
            }
            catch (System.Net.WebException wex)
            {
                ProgressBarVisibility = false;
                this.ShowNoInternetDialog();
                GAService.GetGASInstance().TrackAppException($"Log In {wex.Status}", wex);
                return;
            }
            catch (Exception ex)
            {
                ProgressBarVisibility = false;
                this.ShowNoInternetDialog();
                GAService.GetGASInstance().TrackAppException("Log In", ex);
                return;
            }

            // A response that parses to no profile is treated as wrong credentials and is tracked
            // as an authorization error.
            if (loginUser == null)
            {
                _mainLayout.SimpleSnackbar(Resource.String.credential_error);
                GAService.GetGASInstance().TrackAppEvent(logInEvent, "authorization error");
                ProgressBarVisibility = false;
                return;
            }

            var editor = pref.Edit();
            loginUser.Save(editor); //пишем всё в SharedPreferences
            editor.PutString("phoneNumber", loginUser.Phone);
            // firstTimeOnPharmacies is reset to true on every successful sign-in.
            editor.PutBoolean("firstTimeOnPharmacies", true);
            editor.Remove("userIDGuid"); //clears guid for mixsearch
            editor.Apply();

            GAService.GetGASInstance().TrackAppEvent(logInEvent, " ");

            // The sync is awaited before leaving, so the profile screen opens only after history
            // and favorites have been pulled or have failed.
            await SyncUserData();
            ProgressBarVisibility = false;

            StartActivity(new Intent(this, typeof(UserProfileActivity)));
            // Finishing removes the login screen from the back stack once the profile screen has
            // been started.
            Finish();
        }

        /// <summary>
        /// SyncHistory and SyncFavoriteGoods each catch their own errors, so a failed history
        /// download does not skip the favorite-goods one.
        /// </summary>
        private async Task SyncUserData()
        {
            if (!this.IsOnline())
            {
                this.ShowNoInternetDialog();
                return;
            }
            await SyncHistory();
            await SyncFavoriteGoods();
        }

        private async Task SyncHistory()
        {
            try
            {
                await NewestMainActivity.DownloadAndSaveSearchHistoryAsync(this);
            }
            catch (Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("SyncHistory", ex);
            }
        }

        private async Task SyncFavoriteGoods()
        {
            try
            {
                await NewestMainActivity.DownloadAndSaveFavoriteGoodsAsync(this);
            }
            catch (Exception ex)
            {
                GAService.GetGASInstance().TrackAppException("SyncFavoriteGoods", ex);
            }

            // This flag is set even when the download above failed, because it comes after the
            // catch.
            var editor = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).Edit();
            editor.PutBoolean("repopulateMainRecyclerView", true);
            editor.Apply();
        }

        #region OnActivityResult
        /// <summary>
        /// Google results are recognised by the RcSignIn request code. Every other request code
        /// goes to the Facebook callback manager, which then calls OnSuccess, OnCancel or OnError.
        /// </summary>
        protected override async void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == RcSignIn)
            {
                GoogleSignInResult result = Auth.GoogleSignInApi.GetSignInResultFromIntent(data);
                await HandleGoogleSignInResult(result);
            }
            else
            {
                _facebookCallbackManager.OnActivityResult(requestCode, (int)resultCode, data);
            }
        }
        #endregion

        #region FacebookRealisation

        ICallbackManager _facebookCallbackManager;

        private void FacebookSignIn()
        {
            // Only the public_profile permission is requested. The outcome comes back through
            // OnActivityResult.
            LoginManager.Instance.LogInWithReadPermissions(this, new List<string> { "public_profile" });
        }

        public void OnCancel()
        {
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.FacebookLogIn, "cancel");
        }

        public void OnError(FacebookException fe)
        {
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.FacebookLogIn, $"error: {fe.Cause} | {fe.Message}");
        }

        /// <summary>
        /// The access token and the Facebook user id are passed to AuthorizeFacebook. The stored
        /// phone comes first when it has 13 characters, matching the email route's rule. A result
        /// of any other type is only tracked.
        /// </summary>
        public async void OnSuccess(Java.Lang.Object result)
        {
            if (result is LoginResult loginResult)
            {
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.FacebookLogIn, "success");
                var phone = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).GetString("phoneNumber", "+380");
                var authorizeUrl = phone.Length == 13
                    ? VelrevelUrlBuilder.AuthorizeFacebook(phone, loginResult.AccessToken.Token, loginResult.AccessToken.UserId)
                    : VelrevelUrlBuilder.AuthorizeFacebook(loginResult.AccessToken.Token, loginResult.AccessToken.UserId);

                await AuthorizeUser(authorizeUrl, GAEventCategory.FacebookLogIn);
            }
            else
            {
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.FacebookLogIn, "result is not a LoginResult");
            }
        }
        #endregion

        #region GooglePlusRealisation

        #region GoogleAuthorization

        /// <summary>
        /// Request code that OnActivityResult uses to tell Google sign-in results apart from
        /// Facebook ones.
        /// </summary>
        private const int RcSignIn = 1;
        GoogleApiClient _googleApiClient;

        public void OnConnectionFailed(ConnectionResult result)
        {
            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.GoogleLogIn, "connection failed");
        }

        private void GoogleSignIn()
        {
            var signInIntent = Auth.GoogleSignInApi.GetSignInIntent(_googleApiClient);
            StartActivityForResult(signInIntent, RcSignIn);
        }

        /// <summary>
        /// The comparison with true treats a null result as a failure, which is tracked with its
        /// status. A successful result without an account or ID token is tracked with whatever
        /// parts exist and stops without authorizing.
        /// </summary>
        private async Task HandleGoogleSignInResult(GoogleSignInResult result)
        {
            if (result?.IsSuccess == true)
            {
                var account = result?.SignInAccount;
                if (account == null || account.IdToken == null)
                {
                    GAService.GetGASInstance().TrackAppEvent(GAEventCategory.GoogleLogIn, $"{result} {result?.SignInAccount} {result?.SignInAccount?.IdToken}");
                    return;
                }
                else
                {
                    GAService.GetGASInstance().TrackAppEvent(GAEventCategory.GoogleLogIn, "success");
                }
                var phone = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).GetString("phoneNumber", "+380");
                var authorizeUrl = phone.Length == 13
                    ? VelrevelUrlBuilder.AuthorizeGoogle(account.IdToken, phone)
                    : VelrevelUrlBuilder.AuthorizeGoogle(account.IdToken);

                await AuthorizeUser(authorizeUrl, GAEventCategory.GoogleLogIn);
            }
            else
            {
                GAService.GetGASInstance().TrackAppEvent(GAEventCategory.GoogleLogIn, $"{result?.Status}");
            }
        }
        #endregion
        #endregion

        #region RemindPasswordDialog
        /// <summary>
        /// Builds a dialog prefilled with the login email and the cursor at its end, stretched to
        /// the screen width with the keyboard shown.
        /// </summary>
        private void RemindPasswordDialog()
        {
            try
            {
                var builder = new AlertDialog.Builder(this, Resource.Style.AppCompatAlertDialogStyle);

                var view = LayoutInflater.From(this).Inflate(Resource.Layout.dialog_remind_password, null);
                var emailEditText = view.FindViewById<EditText>(Resource.Id.emailEditText);
                emailEditText.Text = _emailEditText.Text;
                emailEditText.SetSelection(emailEditText.Text.Length);

                builder.SetView(view);

                // The empty handlers only make the buttons exist. The real positive action is
                // attached after Show, because GetButton returns the button only once the dialog
                // is shown. Attaching Click there replaces the button's own listener, so the
                // dialog no longer closes by itself.
                builder.SetPositiveButton(Resource.String.ok, (dialog, which) => { });

                builder.SetNegativeButton(Resource.String.cancel, (dialog, which) => { });

                var remindPasswordDialog = builder.Create();
                remindPasswordDialog.Window.SetLayout(Resources.DisplayMetrics.WidthPixels, ViewGroup.LayoutParams.WrapContent);
                remindPasswordDialog.Window.SetSoftInputMode(SoftInput.StateVisible);

                remindPasswordDialog.Show();

                remindPasswordDialog.GetButton((int)DialogButtonType.Positive).Click += async (senderAlert, args) =>
                {
                    var email = emailEditText.Text;
                    if (email.IsAValidEmail())
                    {
                        try
                        {
                            var remindExceptionJson = await AndroidUrlBuilder.FetchWebRequestAsync(this,
                                VelrevelUrlBuilder.RemindPass(email), null);
                            // JsonToError is called for its effect alone. When it throws a
                            // TException, that message is shown under the email field and the
                            // dialog stays open.
                            JsonTo.JsonToError(remindExceptionJson);
                            // Reached only when nothing was thrown. The dialog has to be closed
                            // here, since the positive button no longer closes it.
                            remindPasswordDialog.Dismiss();
                            _mainLayout.SimpleSnackbar(Resource.String.spam_folder_hint);
                            GAService.GetGASInstance().TrackAppEvent(GAEventCategory.RemindPassword, " ");
                        }
                        catch (TException tEx)
                        {
                            ShowError(remindPasswordDialog, emailEditText, tEx.Message);
                        }
                        catch (Exception ex)
                        {
                            GAService.GetGASInstance().TrackAppException("RemindPassword", ex);
                            ShowError(remindPasswordDialog, emailEditText, Resources.GetString(Resource.String.sending_failed));
                        }
                    }
                    else
                    {
                        ShowError(remindPasswordDialog, emailEditText, Resources.GetString(Resource.String.incorrect_email_format));
                    }
                };
            }
            catch (Exception ex)
            {
                // Failures while building or showing the dialog are only tracked, and the user
                // then sees no dialog.
                GAService.GetGASInstance().TrackAppException("remindPasswordDialog", ex);
            }
        }

        /// <summary>
        /// Shows the error on the dialog's email wrapper and arms a one-shot text-changed handler.
        /// Removing the handler before adding it keeps a single subscription after repeated errors.
        /// </summary>
        private void ShowError(AlertDialog remindPasswordDialog, EditText emailEditText, string errorMessage)
        {
            _remindDialogEmailLayout = remindPasswordDialog.FindViewById<TextInputLayout>(Resource.Id.remindDialogWrapper);
            _remindDialogEmailLayout.Error = errorMessage;

            emailEditText.TextChanged -= EmailEditTextRemindDialog_TextChanged;
            emailEditText.TextChanged += EmailEditTextRemindDialog_TextChanged;
        }

        /// <summary>
        /// Clears the error on the first edit and unsubscribes itself, so ShowError must attach it
        /// again for the next error.
        /// </summary>
        private void EmailEditTextRemindDialog_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            if (_remindDialogEmailLayout != null)
            {
                _remindDialogEmailLayout.Error = null;
            }

            if (sender is EditText editText)
            {
                editText.TextChanged -= EmailEditTextRemindDialog_TextChanged;
            }
        }
        #endregion
    }
}
