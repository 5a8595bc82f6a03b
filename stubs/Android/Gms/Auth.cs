// Stand-in for Xamarin.GooglePlayServices.Auth's Android.Gms.Auth.Api and .Auth.Api.SignIn: the sign-in intent opens a
// stand-in activity that reports the account in the environment variable GOOGLE_ACCOUNT, or a failed status.
using System;
using Android.App;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Common.Apis;
using Android.OS;

namespace Android.Gms.Auth.Api
{
    public static class Auth
    {
        public static readonly Common.Apis.Api GOOGLE_SIGN_IN_API = new Common.Apis.Api();
        public static IGoogleSignInApi GoogleSignInApi { get; } = new SignInApi();

        class SignInApi : IGoogleSignInApi
        {
            /// <summary>
            /// The client is ignored here; Play services builds the intent from the sign-in options
            /// the client was configured with.
            /// </summary>
            public Intent GetSignInIntent(GoogleApiClient client) => new Intent(StandIn.Device.AppContext, typeof(StandIn.GoogleSignInActivity));

            public GoogleSignInResult GetSignInResultFromIntent(Intent data)
            {
                var account = data?.GetStringExtra("account");
                // The ID token is just the account string from the extra here, where Play services
                // gives a signed token issued by Google.
                return new GoogleSignInResult
                {
                    SignInAccount = string.IsNullOrEmpty(account) ? null : new GoogleSignInAccount { IdToken = account },
                    Status = new Statuses(string.IsNullOrEmpty(account) ? 12501 : 0)
                };
            }
        }
    }
}

namespace Android.Gms.Auth.Api.SignIn
{
    public interface IGoogleSignInApi
    {
        Intent GetSignInIntent(GoogleApiClient client);
        GoogleSignInResult GetSignInResultFromIntent(Intent data);
    }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        public string IdToken { get; internal set; }
    }

    public class GoogleSignInResult : Java.Lang.Object
    {
        public bool IsSuccess => Status.IsSuccess;
        public GoogleSignInAccount SignInAccount { get; internal set; }
        public Statuses Status { get; internal set; }
    }

    public class GoogleSignInOptions : Java.Lang.Object
    {
        public static GoogleSignInOptions DefaultSignIn { get; } = new GoogleSignInOptions();

        public class Builder : Java.Lang.Object
        {
            public Builder(GoogleSignInOptions googleSignInOptions) { }
            public Builder RequestIdToken(string serverClientId) => this;
            public Builder RequestEmail() => this;
            public GoogleSignInOptions Build() => new GoogleSignInOptions();
        }
    }
}

namespace StandIn
{
    // Stand-in for a sign-in screen: it finishes at once with the account in the environment variable Variable
    // (extra "account", result Ok), or with Canceled when none is set.
    public abstract class AccountActivity : Activity
    {
        protected abstract string Variable { get; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var account = Environment.GetEnvironmentVariable(Variable);
            SetResult(string.IsNullOrEmpty(account) ? Result.Canceled : Result.Ok, new Intent().PutExtra("account", account));
            Finish();
        }
    }

    public class GoogleSignInActivity : AccountActivity
    {
        protected override string Variable => "GOOGLE_ACCOUNT";
    }
}
