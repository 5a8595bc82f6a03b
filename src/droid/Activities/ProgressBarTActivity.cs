using Android.Views;
using Android.Widget;
using Velrevel.droid.Classes;

namespace Velrevel.droid.Activities
{
    /// <summary>
    /// An activity with a progress overlay: subclasses find _progressBar in their layout.
    /// </summary>
    public abstract class ProgressBarTActivity : DefaultTActivity
    {
        protected RelativeLayout _progressBar;

        /// <summary>
        /// May be set from any thread. While shown, the window ignores touches.
        /// </summary>
        public bool ProgressBarVisibility
        {
            get { return _progressBar?.Visibility == ViewStates.Visible; }
            set
            {
                RunOnUiThread(() =>
                {
                    try
                    {
                        _progressBar.Visibility = value ? ViewStates.Visible : ViewStates.Gone;
                        if (value)
                        {
                            Window.SetFlags(WindowManagerFlags.NotTouchable, WindowManagerFlags.NotTouchable);
                        }
                        else
                        {
                            Window.ClearFlags(WindowManagerFlags.NotTouchable);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        GAService.GetGASInstance().TrackAppException("RunOnUiThread ProgressBarVisibility " + value, ex);
                    }
                });
            }
        }
    }
}
