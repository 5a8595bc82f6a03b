/*
 * Gives a share screen whose buttons send the app link to messaging or social apps. Each targeted
 * button sets a package on an ActionSend intent, and StartActivity throws when that package is
 * missing. The catch blocks then fall back to another package, a browser page or the generic
 * chooser. A share event is logged only after StartActivity returns, and the copy button puts the
 * store link on the clipboard.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Timers;
using Android.Content.PM;

namespace Velrevel.droid.Activities
{
	[Activity(ScreenOrientation = ScreenOrientation.Portrait)]
	public class ShareActivity : DefaultTActivity
	{
		#region -------------- Overrided methods --------------

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.TShareActivityLayout);
			Classes.GAService.GetGASInstance().TrackAppPage("Share");
			SetUpToolbar(Resource.String.share);

			FindViewById<ImageButton>(Resource.Id.telegram).Click += (c, d) =>
			{
				try
				{
					var shareIntent = new Intent(Intent.ActionSend);
					// Pinning the package sends the text only to that app. If it is not installed,
					// StartActivity throws ActivityNotFoundException and the inner catch tries an
					// alternate package.
					shareIntent.SetPackage("org.telegram.messenger");
					shareIntent.SetType("text/plain");
					var text = Resources.GetString(Resource.String.app_link);
					shareIntent.PutExtra(Intent.ExtraText, text);
					StartActivity(shareIntent);
					Classes.GAService.GetGASInstance().TrackAppEvent(shared.GAEventCategory.Share, "telegram");
				}
				catch
				{
					try
					{
						var shareIntent = new Intent(Intent.ActionSend);
						shareIntent.SetPackage("org.thunderdog.challegram");
						shareIntent.SetType("text/plain");
						var text = Resources.GetString(Resource.String.app_link);
						shareIntent.PutExtra(Intent.ExtraText, text);
						StartActivity(shareIntent);
						Classes.GAService.GetGASInstance().TrackAppEvent(shared.GAEventCategory.Share, "telegram X");
					}
					catch
					{
						// The last fallback: the system chooser lists every app that accepts text.
						ChooseAppToShare();
					}
				}
			};
			FindViewById<ImageButton>(Resource.Id.facebook).Click += (c, d) =>
			{
				try
				{
					var shareIntent = new Intent(Intent.ActionSend);
					shareIntent.SetPackage("com.facebook.katana");
					shareIntent.SetType("text/plain");
					// This button shares play_market_link, while the other targeted buttons and
					// the chooser use app_link.
					var text = Resources.GetString(Resource.String.play_market_link);
					shareIntent.PutExtra(Intent.ExtraText, text);
					StartActivity(shareIntent);
					Classes.GAService.GetGASInstance().TrackAppEvent(shared.GAEventCategory.Share, "fb");
				}
				catch
				{
					try
					{
						// Without the app, a web sharer page opens in whatever handles ActionView
						// for the URL.
						StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("https://www.facebook.com/sharer/sharer.php?u=https://play.google.com/store/apps/details?id=com.example.pharmacyfinder")));
						Classes.GAService.GetGASInstance().TrackAppEvent(shared.GAEventCategory.Share, "fb browser");
					}
					catch
					{
						ChooseAppToShare();
					}
				}
			};
			FindViewById<ImageButton>(Resource.Id.viber).Click += (c, d) =>
			{
				try
				{
					var shareIntent = new Intent(Intent.ActionSend);
					shareIntent.SetPackage("com.viber.voip");
					shareIntent.SetType("text/plain");
					var text = Resources.GetString(Resource.String.app_link);
					shareIntent.PutExtra(Intent.ExtraText, text);
					StartActivity(shareIntent);
					Classes.GAService.GetGASInstance().TrackAppEvent(shared.GAEventCategory.Share, "viber");
				}
				catch
				{
					// This button has only one fallback, straight to the chooser.
					ChooseAppToShare();
				}
				
			};
			FindViewById<ImageButton>(Resource.Id.ellipsis).Click += (c, d) =>
			{
				ChooseAppToShare();
			};
			FindViewById<Button>(Resource.Id.copy_link).Click += (c, d) =>
			{
				try
				{
					var clipboard = (ClipboardManager)GetSystemService(ClipboardService);
					var clip = ClipData.NewPlainText("PharmacyFinder", Resources.GetString(Resource.String.play_market_link));
					// Setting PrimaryClip replaces whatever was on the clipboard. Failures are
					// logged and no toast is shown.
					clipboard.PrimaryClip = clip;
					Toast.MakeText(this, Resource.String.cpyied_to_clipboard, ToastLength.Short).Show();
					Classes.GAService.GetGASInstance().TrackAppEvent(shared.GAEventCategory.Share, "copy link");
				}
				catch(Exception e)
				{
					Classes.GAService.GetGASInstance().TrackAppException("Copying link to clipboard", e);
				}
			};
		}
		/// <summary>
		/// Used as the final fallback by the targeted buttons and directly by the ellipsis button.
		/// Exceptions are logged and not rethrown.
		/// </summary>
		private void ChooseAppToShare()
		{
			try
			{
				var shareIntent = new Intent(Intent.ActionSend);
				shareIntent.SetType("text/plain");
				var text = Resources.GetString(Resource.String.app_link);
				shareIntent.PutExtra(Intent.ExtraText, text);
				StartActivity(Intent.CreateChooser(shareIntent, Resources.GetString(Resource.String.other_apps)));
				Classes.GAService.GetGASInstance().TrackAppEvent(shared.GAEventCategory.Share, "choose app");
			}
			catch(Exception ex)
			{
				Classes.GAService.GetGASInstance().TrackAppException("ChooseAppToShare", ex);
			}
		}
		#endregion
	}
}
