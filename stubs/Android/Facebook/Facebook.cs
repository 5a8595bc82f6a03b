// Stand-in for Xamarin.Facebook.Android's Xamarin.Facebook and Xamarin.Facebook.Login: the login opens a stand-in
// activity for result; the callback manager turns its result into OnSuccess with the account in the environment
// variable FACEBOOK_ACCOUNT as token and user id, or OnCancel when none is set.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Xamarin.Facebook.Login;

namespace Xamarin.Facebook
{
    public class AccessToken : Java.Lang.Object
    {
        internal AccessToken(string token, string userId)
        {
            Token = token;
            UserId = userId;
        }

        public string Token { get; }
        public string UserId { get; }
    }

    public class FacebookException : Java.Lang.RuntimeException
    {
        public FacebookException(string message) : base(message) { }
    }

    public interface ICallbackManager
    {
        bool OnActivityResult(int requestCode, int resultCode, Intent data);
    }

    public interface IFacebookCallback
    {
        void OnCancel();
        void OnError(FacebookException error);
        void OnSuccess(Java.Lang.Object result);
    }

    public static class CallbackManagerFactory
    {
        public static ICallbackManager Create() => new CallbackManager();
    }

    internal class CallbackManager : ICallbackManager
    {
        internal IFacebookCallback Callback;

        public bool OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (requestCode != LoginManager.RequestCode || Callback == null)
            {
                return false;
            }
            var account = data?.GetStringExtra("account");
            if (resultCode == (int)Result.Ok && !string.IsNullOrEmpty(account))
            {
                // Both the token and the user id are the account text, whereas a real AccessToken
                // carries a token issued by Facebook and the user's own id.
                Callback.OnSuccess(new LoginResult(new AccessToken(account, account)));
            }
            else
            {
                Callback.OnCancel();
            }
            return true;
        }
    }
}

namespace Xamarin.Facebook.Login
{
    public class LoginResult : Java.Lang.Object
    {
        internal LoginResult(AccessToken accessToken) { AccessToken = accessToken; }
        public AccessToken AccessToken { get; }
    }

    public class LoginManager : Java.Lang.Object
    {
        internal const int RequestCode = 64206; // Facebook's login request code

        public static LoginManager Instance { get; } = new LoginManager();

        public void RegisterCallback(ICallbackManager callbackManager, IFacebookCallback callback) { ((CallbackManager)callbackManager).Callback = callback; }

        public void LogInWithReadPermissions(Activity activity, ICollection<string> permissions)
        {
            // The permissions are ignored; the real login requests them from Facebook.
            activity.StartActivityForResult(new Intent(activity, typeof(StandIn.FacebookLoginActivity)), RequestCode);
        }
    }
}

namespace StandIn
{
    public class FacebookLoginActivity : AccountActivity
    {
        protected override string Variable => "FACEBOOK_ACCOUNT";
    }
}
