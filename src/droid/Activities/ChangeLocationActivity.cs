using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Widget;
using Velrevel.shared.Classes;

namespace Velrevel.droid.Activities
{
    /// <summary>
    /// A screen where the user picks a town or an address: a search field, a hint text and the
    /// list of suggestions. The chosen region is saved and reported to the caller.
    /// </summary>
    public abstract class ChangeLocationActivity : DefaultTActivity
    {
        protected TextView _infoText;
        protected RecyclerView _locationSuggestionsRecyclerView;
        protected string _query;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ChangeLocation);

            _infoText = FindViewById<TextView>(Resource.Id.infoText);
            _locationSuggestionsRecyclerView = FindViewById<RecyclerView>(Resource.Id.locationSuggestionsRecyclerView);
            _locationSuggestionsRecyclerView.SetLayoutManager(new LinearLayoutManager(this));
            FindViewById<EditText>(Resource.Id.locationEditText).TextChanged += ChangeLocation_TextChanged;
        }

        protected abstract void ChangeLocation_TextChanged(object sender, TextChangedEventArgs e);

        /// <summary>
        /// Saves the region and turns automatic location off, so the choice is kept.
        /// </summary>
        protected void SaveAndReset(Region region)
        {
            var editor = Application.Context.GetSharedPreferences("restoreState", FileCreationMode.Private).Edit();
            region.Save(editor);
            editor.PutBoolean("autoupdateLocation", false);
            editor.Apply();
        }

        protected void SetRegionChangedResult()
        {
            SetResult(Result.Ok, new Intent().PutExtra("regionHasChanged", true));
        }
    }
}
