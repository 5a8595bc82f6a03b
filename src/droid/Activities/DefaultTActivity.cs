/*
 * Base activity for the screens that share its toolbar setup. It enables drawing of system bar
 * backgrounds on API 21 and above and initializes the analytics service each time an activity is
 * created. It sets up the support toolbar with an up arrow and maps that arrow to OnBackPressed.
 */
using Android.App;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Velrevel.droid.Classes;

namespace Velrevel.droid.Activities
{
    [Activity(ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public abstract class DefaultTActivity : AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if ((int)Build.VERSION.SdkInt >= 21)
            {
                Window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            }

            //GA START
            GAService.GetGASInstance().Initialize(this);
            //GA END
        }

        /// <summary>
        /// Call this after SetContentView, because the toolbar is looked up in the current layout
        /// by Resource.Id.toolbar.
        /// </summary>
        protected void SetUpToolbar(int titleId)
        {
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = Resources.GetString(titleId);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        protected void SetUpToolbar(string title = "")
        {
            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            SupportActionBar.Title = title;
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The up arrow behaves like the back button rather than navigating to a declared
            // parent.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                OnBackPressed();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
