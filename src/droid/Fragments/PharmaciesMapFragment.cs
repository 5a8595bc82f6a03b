/*
 * Shows pharmacies as markers on a Google map inside a fragment, showing only those near the
 * camera centre at the current zoom. OnCreateView requests the map, OnMapReady stores it and
 * builds the shared icons, and OnMapLoaded calls ShowUkraine, which moves the camera to a fixed
 * box and records the frame that GetScreenX and GetScreenY divide by. Display creates one hidden
 * marker per pharmacy and has MakeScreens index the pharmacies by a zoom-and-cell code in a big
 * table and a small table. On each OnCameraIdle the camera centre becomes a code, and CameraMove
 * shows the markers in that cell and its eight neighbours and hides the rest. Map work is posted
 * to the UI thread because timer callbacks run on other threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.OS;
using Android.Preferences;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Plugin.Multilingual;
using Refractored.Fab;
using Velrevel.shared;
using Velrevel.shared.Classes;
using Velrevel.droid.Activities;
using Velrevel.droid.Classes;

namespace Velrevel.droid.Fragments
{
	public class PharmaciesMapFragment : Fragment, IOnMapReadyCallback, GoogleMap.IOnMapLoadedCallback, GoogleMap.IOnCameraIdleListener
	{
		/// <summary>
		/// Pharmacies to show, each with its rests; the first rest decides the price icon. Each
		/// Display call replaces it.
		/// </summary>
		private Dictionary<Pharmacy, List<Rest>> _pharmaciesAndRests = new Dictionary<Pharmacy, List<Rest>>();
		private RelativeLayout _mainLayout;
		private FloatingActionButton _currentLocationFab;
		private Button _changeFragment_Map;

		private const int MinZoom = 2;
		private const int MaxZoom = 21;
		/// <summary>
		/// Offsets added to a screen code to reach the same cell and its eight neighbours: ±1 steps
		/// the X index, ±1000000 steps the Y index, and the others are diagonals. Example:
		/// 10000005000007 (zoom 10, Y 5, X 7) plus 999999 gives 10000006000006 (Y 6, X 6).
		/// </summary>
		readonly int[] ScreenCodeSummands = { 0, 1, 1000000, -1, -1000000, 1000001, -1000001, 999999, -999999 };
		public const float DefaultZoom = 16f;
		/// <summary>
		/// Zoom at which markers switch between point icons and price icons; see OnCameraIdle.
		/// </summary>
		public const float ChangingZoom = 14.5f;
		private const int DeltaZoomFromUrlToGoogle = 1; // for example, from 18 in URL there should be 19 in Google Maps
		private const int DeltaZoomForSmallMarkers = 2; // usefull when user zoom out
		/// <summary>
		/// Zoom at which the whole frame counts as one cell; -1 until the first camera idle sets it
		/// to 3, 4 or 5.
		/// </summary>
		private int UkraineBoundsZoom = -1;

		private List<Pharmacy> _pharmacies = new List<Pharmacy>();
		/// <summary>
		/// Screen code to the pharmacies that show a big marker in that cell, at the zoom held in
		/// the code; _screensSmall does the same for small markers. MakeScreens rebuilds both.
		/// </summary>
		private Dictionary<long, List<Pharmacy>> _screensBig = new Dictionary<long, List<Pharmacy>>();
		private Dictionary<long, List<Pharmacy>> _screensSmall = new Dictionary<long, List<Pharmacy>>();
		/// <summary>
		/// Two-way link between pharmacies and their markers, filled together in Display; the
		/// reverse map compares marker keys with MarkerEqualityComparer.
		/// </summary>
		private Dictionary<Pharmacy, Marker> _markerByPharmacy = new Dictionary<Pharmacy, Marker>();
		/// <summary>
		/// Markers shown by the last CameraMove, kept so the next call can hide those that drop out
		/// of view.
		/// </summary>
		private HashSet<Marker> _visibleMarkers = new HashSet<Marker>();
		private Dictionary<Marker, Pharmacy> _pharmacyByMarker = new Dictionary<Marker, Pharmacy>(new MarkerEqualityComparer());
		/// <summary>
		/// Index 0 marks the user, 1 and 2 are point icons and 3 is the unknown-price icon;
		/// ShowMarkersFromList treats any index of 3 or more as a request for a price icon.
		/// </summary>
		private BitmapDescriptor[] MarkerIcons;

		/// <summary>
		/// Visible region right after ShowUkraine's camera move; it is the origin and size of the
		/// cell grid.
		/// </summary>
		private LatLng UkraineBoundsSouthwest;
		private LatLng UkraineBoundsNortheast;
		private double UkraineBoundsWidth;
		private double UkraineBoundsHeight;

		public GoogleMap GoogleMap { get; private set; }
		public bool GoogleMapHasLoaded { get; private set; }
		public Marker LocationMarker { get; private set; }

		/// <summary>
		/// Zoom and code of the last drawn camera position; OnCameraIdle compares against them to
		/// decide whether to redraw.
		/// </summary>
		private float _lastZoom = MinZoom;
		private long _lastCode = -1L;
		public event EventHandler MapRendered;
		public bool RenderedMap { get; private set; }

		/// <summary>
		/// Its Elapsed handler disposes it, so it fires once; OnMapLoaded swaps in a new timer.
		/// </summary>
		public Timer RegionTimer { get; private set; } = new Timer();
		/// <summary>
		/// Set when Display arrives before the map has loaded, so that OnMapLoaded can replay it.
		/// </summary>
		private bool _needToDisplaySthStraightAway = false;

		#region Fragment
		public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate (Resource.Layout.fragment_pharmacies_map, container, false);
			_mainLayout = v.FindViewById<RelativeLayout> (Resource.Id.mainLayout);
			_currentLocationFab = v.FindViewById<FloatingActionButton> (Resource.Id.currentLocationFab);
			_changeFragment_Map = v.FindViewById<Button> (Resource.Id.changeFragment_Map);

			_currentLocationFab.Click += CurrentLocationFab_Click;
			_currentLocationFab.Size = FabSize.Mini;

			// The hosting activity must implement IPharmaciesFragmentContainer, or this cast
			// throws.
			_changeFragment_Map.Click += ((IPharmaciesFragmentContainer) Activity).PharmaciesFragment.ChangeFragmentFab_Click;

			var restoreState = global::Android.App.Application.Context.GetSharedPreferences ("restoreState", FileCreationMode.Private);
			// Reads pharmaciesViewType first, then ABTestPharmacyViewType, both defaulting to map;
			// the activity subscribes to MapRendered only in map mode.
			switch (restoreState.Contains ("pharmaciesViewType") ? restoreState.GetString ("pharmaciesViewType", "map") : restoreState.GetString ("ABTestPharmacyViewType", "map")) {
				case "map":
					switch (Activity) {
						case PharmaciesActivity pharmaciesActivity:
							MapRendered += pharmaciesActivity.PharmaciesActivityIsReady;
							break;
						case NearbyTownPharmaciesActivity nearbyTownPharmaciesActivity:
							MapRendered += nearbyTownPharmaciesActivity.OnMapIsReady;
							break;
					}
					break;
			}

			SupportMapFragment mapFragment = SupportMapFragment.NewInstance ();
			ChildFragmentManager.BeginTransaction ().Replace (Resource.Id.googleMap, mapFragment).CommitAllowingStateLoss ();
			// Each view gets a new map fragment, and so a new map, which OnMapReady stores in
			// place of any earlier one.
			mapFragment.GetMapAsync (this);

			return v;
		}

		public void OnMapReady (GoogleMap googleMap) // when the map is ready to display it runs this method (only one time per Fragment)
		{
			GoogleMap = googleMap;
			
			Activity.RunOnUiThread (() => {
				GoogleMap.SetOnMapLoadedCallback (this);
			}); // it runs only once // when google map has loaded
			Activity.RunOnUiThread (() => {
				GoogleMap.SetOnCameraIdleListener (this);
			});// when user ended dragging the map
			
			GoogleMap.MarkerClick += MarkerClick;

			// Built once per map. Display and AddCurrentLocationMarker only index into it after
			// the map is set here.
			MarkerIcons = new[] {
				BitmapDescriptorFactory.FromResource (Resource.Drawable.icMapPoint_user), //your location
				BitmapDescriptorFactory.FromBitmap (Activity.BitmapFromXmlResource (Resource.Drawable.vector_drawable_plus_map_point)), // S
				BitmapDescriptorFactory.FromBitmap (Activity.BitmapFromXmlResource (Resource.Drawable.vector_drawable_empty_map_point)), // unknown price
				BitmapDescriptorFactory.FromBitmap (new PharmacyPriceMarkerIconGenerator (Activity, 1).MakeIcon (Resource.String.unknown_price))
			};
		}

		public void OnMapLoaded() // when google maps has loaded (but doesn't render)
		{
			GoogleMapHasLoaded = true;
			// Any value other than these four leaves the map's default type.
			switch (PreferenceManager.GetDefaultSharedPreferences(Activity).GetString("mapTypeList", "MapTypeNormal"))
			{
				case "MapTypeNormal":
					Activity.RunOnUiThread(() => { GoogleMap.MapType = GoogleMap.MapTypeNormal; });
					break;
				case "MapTypeSatellite":
					Activity.RunOnUiThread(() => { GoogleMap.MapType = GoogleMap.MapTypeSatellite; });
					break;
				case "MapTypeHybrid":
					Activity.RunOnUiThread(() => { GoogleMap.MapType = GoogleMap.MapTypeHybrid; });
					break;
				case "MapTypeTerrain":
					Activity.RunOnUiThread(() => { GoogleMap.MapType = GoogleMap.MapTypeTerrain; });
					break;
			}
			if (Android.OS.Build.VERSION.SdkInt == Android.OS.BuildVersionCodes.LollipopMr1) // temporary ANR fix for Android 5.1
			{
				Activity.RunOnUiThread(() => { GoogleMap.SetMaxZoomPreference(DefaultZoom); });
			}

			// Must run before any cell maths, because it records the frame that GetScreenX and
			// GetScreenY divide by.
			ShowUkraine ();

			AddCurrentLocationMarker();

			// A Display call that came too early is replayed from a timer after a delay. This path
			// returns before MapWasLoaded and before the region timer is started.
			if (_needToDisplaySthStraightAway)
			{
				Timer displaySthStraightAwayTimer = new Timer();
				displaySthStraightAwayTimer.Elapsed += DisplaySthStraightAwayTimer_Elapsed;
				displaySthStraightAwayTimer.Interval = Resources.GetInteger (Resource.Integer.intervalMSLongerTimer2000);
				displaySthStraightAwayTimer.Enabled = true;
				return;
			}

			// Raises MapRendered at most once per fragment.
			MapWasLoaded();

			var restoreState = global::Android.App.Application.Context.GetSharedPreferences ("restoreState", FileCreationMode.Private);
			// Only a PharmaciesActivity with location auto-update on, which is the default, gets a
			// timer that falls back to asking for the region.
			if (Activity is PharmaciesActivity pharmaciesActivity && restoreState.GetBoolean ("autoupdateLocation", true)) {
				RegionTimer.Dispose ();
				RegionTimer = new Timer ();
				RegionTimer.Interval = Resources.GetInteger (Resource.Integer.interval15s);
				RegionTimer.Elapsed += RegionTimer_Elapsed;
				RegionTimer.Enabled = true;

				Toast.MakeText (pharmaciesActivity, Resource.String.pharmacy_fragment_not_found_locatio, ToastLength.Short)?.Show();
			}
		}

		/// <summary>
		/// Runs on a timer thread. If no location has arrived by then and the region still equals a
		/// new Region, it fetches the region and calls OnLocationReceived. Exceptions are only
		/// reported, since an async void handler has no caller to catch them.
		/// </summary>
		private async void RegionTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				((Timer)sender).Dispose();

				if (!(Activity is PharmaciesActivity pharmaciesActivity))
				{
					return;
				}

				if (!pharmaciesActivity.ReceivedLocation && pharmaciesActivity.PharmaciesFragment.Region.Equals (new Region())) {
					GAService.GetGASInstance ().TrackAppEvent (GAEventCategory.GetRegion, "Map");
					await pharmaciesActivity.GetRegionAsync ();
					pharmaciesActivity.OnLocationReceived (EventArgs.Empty);
				}
			}
			catch (Exception ex)
			{
				GAService.GetGASInstance().TrackAppException("RegionTimer_Elapsed M", ex);
			}
		}
		
		/// <summary>
		/// Replays the Display call that OnMapLoaded postponed, with the progress bar shown around
		/// it. The flag is cleared first, so a later tick does nothing.
		/// </summary>
		private void DisplaySthStraightAwayTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				((Timer) sender).Dispose();

				if (_needToDisplaySthStraightAway)
				{
					_needToDisplaySthStraightAway = false;
					// These three posts run in order on the UI thread.
					Activity.RunOnUiThread(() =>
					{
						try
						{
							((ProgressBarTActivity)Activity).ProgressBarVisibility = true;
						}
						catch (Exception ex)
						{
							GAService.GetGASInstance().TrackAppException("PA PBV t", ex);
						}
					});
					// Display runs on the UI thread, so OnCameraIdle cannot read the screens and
					// markers while they are rebuilt.
					Activity.RunOnUiThread(() =>
					{
						try
						{
							Display(_pharmaciesAndRests);
						}
						catch (Exception ex)
						{
							GAService.GetGASInstance().TrackAppException("OnMapLoaded Display", ex);
						}
					});
					Activity.RunOnUiThread(() =>
					{
						try
						{
							((ProgressBarTActivity)Activity).ProgressBarVisibility = false;
						}
						catch (Exception ex)
						{
							GAService.GetGASInstance().TrackAppException("PA PBV f", ex);
						}
					});
				}
			}
			catch (Exception ex)
			{
				GAService.GetGASInstance().TrackAppException("DisplaySthStraightAwayTimer_Elapsed", ex);
			}
		}
		#endregion

		#region googleMap
		/// <summary>
		/// Before the map loads, this only stores the data and sets the flag. After that it clears
		/// the map, rebuilds the marker links and cell tables, adds one hidden marker per pharmacy
		/// and moves the camera. Markers appear only when OnCameraIdle runs after that move.
		/// </summary>
		public void Display (Dictionary<Pharmacy, List<Rest>> pharmaciesAndRests)
		{
			_pharmaciesAndRests = pharmaciesAndRests;
			if (!GoogleMapHasLoaded) {
				_needToDisplaySthStraightAway = true;
				return;
			}

			_pharmacies = _pharmaciesAndRests.Keys.ToList();

			// Clear also removes the location marker, so it is added again next.
			Activity.RunOnUiThread (() => {
				GoogleMap.Clear ();
			});

			AddCurrentLocationMarker ();

			_markerByPharmacy.Clear ();
			_pharmacyByMarker.Clear ();
			_visibleMarkers.Clear ();
			// With the last code reset, the next OnCameraIdle finds a different code and redraws
			// the new, still hidden markers.
			_lastCode = -1L;

			Activity.RunOnUiThread (() => {
				GoogleMap.SetOnCameraIdleListener (null);
			});// when user ended dragging the map
			MakeScreens (_pharmacies);
			Activity.RunOnUiThread (() => {
				GoogleMap.SetOnCameraIdleListener (this);
			});// when user ended dragging the map

			foreach (Pharmacy pharmacy in _pharmacies) {
				if (!_markerByPharmacy.ContainsKey(pharmacy)) {
					Activity.RunOnUiThread (() => {
						try {
							// New markers start hidden with the empty point icon; CameraMove sets
							// their real icon later and shows them.
							Marker marker = GoogleMap.AddMarker(new MarkerOptions ().SetPosition (pharmacy.Location).SetIcon (MarkerIcons [2]).Anchor (0.5f, 0.5f)); // icMapPoint_unknown
							marker.Visible = false;
							_markerByPharmacy.Add (pharmacy, marker);
							_pharmacyByMarker.Add (marker, pharmacy);
						} catch (Exception ex) {
							GAService.GetGASInstance().TrackAppException("GM AddMarker", ex);
						}
					});
				}
			}

			// Camera target: the nearest pharmacies for a precise place, the town box for a set
			// region, and otherwise the whole fixed box.
			if (Activity is IPharmaciesFragmentContainer pharmaciesFragmentContainer) {
				if (pharmaciesFragmentContainer.PharmaciesFragment.Region.IsPrecisePlace)
				{
					ShowNearbyPharmacies ();
				}
				else if (!pharmaciesFragmentContainer.PharmaciesFragment.Region.Equals (new Region ()))
				{
					ShowTown ();
				}
				else
				{
					ShowUkraine ();
				}
			} else {
				ShowUkraine ();
			}
		}

		/// <summary>
		/// Precomputes the cell each pharmacy falls in for every zoom from MinZoom to MaxZoom,
		/// filing it in the big or small table. Up to UkraineBoundsZoom the cell is taken against
		/// the whole frame; above it each axis is split into 2^(zoom - UkraineBoundsZoom) parts.
		/// While UkraineBoundsZoom is -1, the first loop does not run and the second starts at zoom
		/// 0. A pharmacy below its small range is in neither table and is not shown at that zoom.
		/// </summary>
		public void MakeScreens (List<Pharmacy> pharmacies)
		{
			_screensBig.Clear ();
			_screensSmall.Clear ();

			for (int z = MinZoom; z <= UkraineBoundsZoom; z++) {
				foreach (Pharmacy pharmacy in pharmacies) {
					// A pharmacy's zoom is shifted by DeltaZoomFromUrlToGoogle. From that zoom up
					// it shows a big marker, and in the DeltaZoomForSmallMarkers levels just below
					// it shows a small one. Example: Zoom 15 gives big from 16 and small at 14 and
					// 15.
					if (pharmacy.Zoom + DeltaZoomFromUrlToGoogle <= z) {
						long code = GetScreenCode (z, GetScreenY (pharmacy), GetScreenX (pharmacy));
						if (_screensBig.ContainsKey(code)) {
							_screensBig [code].Add (pharmacy);
						} else {
							_screensBig.Add(code, new List<Pharmacy>{ pharmacy } );
						}
					} else if (pharmacy.Zoom + DeltaZoomFromUrlToGoogle - DeltaZoomForSmallMarkers <= z) {
						long code = GetScreenCode (z, GetScreenY (pharmacy), GetScreenX (pharmacy));
						if (_screensSmall.ContainsKey(code)) {
							_screensSmall [code].Add (pharmacy);
						} else {
							_screensSmall.Add(code, new List<Pharmacy>{ pharmacy } );
						}
					}
				}
			}
			// Example: UkraineBoundsZoom 4 and zoom 7 give 8 cells per axis, each an eighth of the
			// frame's width or height.
			for (int z = UkraineBoundsZoom + 1; z <= MaxZoom; z++) {
				foreach (Pharmacy pharmacy in pharmacies)
				{
					if (pharmacy.Zoom + DeltaZoomFromUrlToGoogle <= z)
					{
						long code = GetScreenCode (z, GetScreenY (pharmacy.Location, z), GetScreenX (pharmacy.Location, z));
						if (_screensBig.ContainsKey(code)) {
							_screensBig [code].Add (pharmacy);
						} else {
							_screensBig.Add(code, new List<Pharmacy>{ pharmacy } );
						}
					} else if (pharmacy.Zoom + DeltaZoomFromUrlToGoogle - DeltaZoomForSmallMarkers <= z) {
						long code = GetScreenCode (z, GetScreenY (pharmacy.Location, z), GetScreenX (pharmacy.Location, z));
						if (_screensSmall.ContainsKey(code)) {
							_screensSmall [code].Add (pharmacy);
						} else {
							_screensSmall.Add(code, new List<Pharmacy>{ pharmacy } );
						}
					}
				}
			}
		}

		public void OnCameraIdle ()
		{
			// when user ended dragging the map
			if (GoogleMap == null) {
				return;
			}

			CameraPosition cameraPosition = GoogleMap.CameraPosition;
			// The first idle after ShowUkraine's move fixes UkraineBoundsZoom from the zoom the
			// map chose for the box. Example: 5.7 gives 5, while 6.1 gives 6, which
			// MakeZoomAdequateForUkraineBoundsZoom turns into 4.
			if (_lastZoom == MinZoom && cameraPosition.Zoom != MinZoom && UkraineBoundsZoom == -1) {
				UkraineBoundsZoom = MakeZoomAdequateForUkraineBoundsZoom ((int)cameraPosition.Zoom);
				GAService.GetGASInstance().TrackAppEvent(GAEventCategory.UkraineBoundsZoom, ((int)cameraPosition.Zoom).ToString());
			}

			try
			{
				if (GoogleMapHasLoaded)
				{
					float zoom = cameraPosition.Zoom;
					LatLngBounds visibleRegion = GoogleMap.Projection.VisibleRegion.LatLngBounds;
					int zoomInt = (int)zoom;
					LatLng center = visibleRegion.Center;
					long code = GetScreenCode (zoomInt, GetScreenY (center, zoomInt), GetScreenX (center, zoomInt));
					// Skips only when the cell is unchanged and the zoom stays on one side of
					// ChangingZoom. Example: moving from 15.2 to 15.7 in the same cell returns
					// here, and a zoom of exactly 14.5 always redraws.
					if (code == _lastCode && ((_lastZoom < ChangingZoom && zoom < ChangingZoom) || (_lastZoom > ChangingZoom && zoom > ChangingZoom))) {
						return;
					} else {
						if (zoom > ChangingZoom) {
							// Above ChangingZoom both big and small markers use price icons at
							// index 3 or more. Below it, big markers use the empty point and small
							// markers use the plus point (MarkerIcons[1], marked S).
							CameraMove (code, 3, 3);
						} else {
							CameraMove (code, 2, 1);
						}
						_lastCode = code;
						_lastZoom = zoom;
					}
				}
			}
			catch (Exception ex)
			{
				GAService.GetGASInstance().TrackAppException("OnCameraChange", ex);
			}
		}

		private int MakeZoomAdequateForUkraineBoundsZoom(int zoom)
		{
			if (zoom >= 3 && zoom <= 5) {
				return zoom;
			} else {
				return 4;
			}
		}

		/// <summary>
		/// Collects the markers in the camera's cell and its eight neighbours from both tables into
		/// a new set. It then hides previously shown markers that are not in that set and keeps the
		/// set for the next call.
		/// </summary>
		private void CameraMove (long code, int iconBig, int iconSmall)
		{
			List<Pharmacy> pharmacies = new List<Pharmacy>();
			HashSet<Marker> visibleMarkers = new HashSet<Marker> ();

			for (int i = 0; i < ScreenCodeSummands.Length; i++) {
				if (_screensBig.TryGetValue(code + ScreenCodeSummands[i], out pharmacies)) {
					ShowMarkersFromList (pharmacies, iconBig, visibleMarkers);
				}
				if (_screensSmall.TryGetValue(code + ScreenCodeSummands[i], out pharmacies)) {
					ShowMarkersFromList (pharmacies, iconSmall, visibleMarkers);
				}
			}
			foreach (Marker marker in _visibleMarkers) {
				if (!visibleMarkers.Contains (marker)) {
					marker.Visible = false;
				}
			}

			_visibleMarkers = visibleMarkers;
		}

		/// <summary>
		/// Point icons reuse one shared descriptor and are centred on the location. Price icons are
		/// built for each pharmacy and anchored at bottom centre. Pharmacies that have no marker
		/// are skipped.
		/// </summary>
		private void ShowMarkersFromList(List<Pharmacy> pharmacies, int icon, HashSet<Marker> visibleMarkers) // icon: index in MarkerIcons, 3 and more - price as png
		{
			if (icon < 3) {
				foreach (Pharmacy pharmacy in pharmacies) {
					if (_markerByPharmacy.TryGetValue (pharmacy, out Marker marker)) {
						marker.SetIcon (MarkerIcons[icon]);
						marker.SetAnchor (0.5f, 0.5f);
						marker.Visible = true;
						visibleMarkers.Add (marker);
					}
				}
			} else {
				foreach (Pharmacy pharmacy in pharmacies) {
					if (_markerByPharmacy.TryGetValue (pharmacy, out Marker marker)) {
						marker.SetIcon(GetIcon(Activity, pharmacy, _pharmaciesAndRests[pharmacy], MarkerIcons[3]));
						marker.SetAnchor (0.5f, 1f);
						marker.Visible = true;
						visibleMarkers.Add (marker);
					}
				}
			}
		}

		/// <summary>
		/// Tile index along latitude at this zoom: each zoom step above UkraineBoundsZoom halves
		/// the frame's span. Example: frame height 8 degrees, UkraineBoundsZoom 4 and zoom 6 give
		/// tiles of 2 degrees, so a point 5 degrees above the southwest corner lands in tile 2.
		/// </summary>
		private int GetScreenX (LatLng location, int zoom)
		{
			// Tile row index along latitude at this zoom: the span of the country frame is halved
			// per zoom step above UkraineBoundsZoom. Example: frame height 8 degrees,
			// UkraineBoundsZoom 4, zoom 6 gives tiles of 2 degrees, so a point 5 degrees above the
			// southwest corner lands in tile 2.
			return (int)Math.Floor ((Convert.ToDecimal (location.Latitude) - Convert.ToDecimal (UkraineBoundsSouthwest.Latitude)) / (Convert.ToDecimal (UkraineBoundsHeight) / Convert.ToDecimal (Math.Pow (2, zoom - UkraineBoundsZoom))));
		}

		/// <summary>
		/// Index against the whole frame, used for zooms up to UkraineBoundsZoom: 0 inside the
		/// frame, negative south of it and 1 or more north of it.
		/// </summary>
		private int GetScreenX (Pharmacy pharmacy)
		{
			return (int)Math.Floor ((Convert.ToDecimal (pharmacy.Location.Latitude) - Convert.ToDecimal (UkraineBoundsSouthwest.Latitude)) / Convert.ToDecimal (UkraineBoundsHeight));
		}

		/// <summary>
		/// Same as the latitude case, but along longitude and with the frame width in place of its
		/// height.
		/// </summary>
		private int GetScreenY (LatLng location, int zoom)
		{
			return (int)Math.Floor ((Convert.ToDecimal (location.Longitude) - Convert.ToDecimal (UkraineBoundsSouthwest.Longitude)) / (Convert.ToDecimal (UkraineBoundsWidth) / Convert.ToDecimal (Math.Pow (2, zoom - UkraineBoundsZoom))));
		}

		private int GetScreenY (Pharmacy pharmacy)
		{
			return (int)Math.Floor ((Convert.ToDecimal (pharmacy.Location.Longitude) - Convert.ToDecimal (UkraineBoundsSouthwest.Longitude)) / Convert.ToDecimal (UkraineBoundsWidth));
		}

		/// <summary>
		/// Packs zoom, Y and X into one long as zoom times 10^12 plus Y times 10^6 plus X. Example:
		/// zoom 12, Y 3, X 40 gives 12000003000040. An index that is negative or one million or
		/// more runs into the next field.
		/// </summary>
		private long GetScreenCode (int zoom, int screenY, int screenX)
		{
			return zoom * 1000000000000 + screenY * (long)1000000 + screenX;
		}

		/// <summary>
		/// Moves the camera to a fixed box with padding of a fiftieth of the screen width, so 1080
		/// px gives 21 px. It then stores the region actually visible, which can be larger than the
		/// box, as the grid frame.
		/// </summary>
		private void ShowUkraine () // https://www.google.com.ua/maps/place/%D0%A3%D0%BA%D1%80%D0%B0%D0%B8%D0%BD%D0%B0/@48.8999842,33.6307176,8z/data=!3m1!4b1!4m5!3m4!1s0x40d128d29eeca501:0xa95866f45e24ac66!8m2!3d48.379433!4d31.16558
		{
			if (GoogleMapHasLoaded) {
				Activity.RunOnUiThread (() => {
					try {
						LatLngBounds latLngBounds = new LatLngBounds (
							                           new LatLng (44.387222, 22.163889),
							                           new LatLng (52.334444, 40.198056)
						                           );
						GoogleMap.MoveCamera (CameraUpdateFactory.NewLatLngBounds (latLngBounds, Resources.DisplayMetrics.WidthPixels / 50));
						latLngBounds = GoogleMap.Projection.VisibleRegion.LatLngBounds;
						UkraineBoundsSouthwest = latLngBounds.Southwest;
						UkraineBoundsNortheast = latLngBounds.Northeast;
						UkraineBoundsWidth = UkraineBoundsNortheast.Longitude - UkraineBoundsSouthwest.Longitude;
						UkraineBoundsHeight = UkraineBoundsNortheast.Latitude - UkraineBoundsSouthwest.Latitude;
					} catch (Exception ex) { GAService.GetGASInstance().TrackAppException("RunOnUiThread ShowUkraine", ex); }
				});
			}
		}

		/// <summary>
		/// Animates to the region's box. Does nothing before the map has loaded or when the
		/// activity is not a pharmacies container.
		/// </summary>
		public void ShowTown ()
		{
			if (GoogleMapHasLoaded) {
				if (Activity is IPharmaciesFragmentContainer pharmaciesFragmentContainer) {
					Activity.RunOnUiThread (() => {
						try {
							LatLngBounds latLngBounds = new LatLngBounds (
								                           pharmaciesFragmentContainer.PharmaciesFragment.Region.Southwest,
								                           pharmaciesFragmentContainer.PharmaciesFragment.Region.Northeast
							                           );
							GoogleMap.AnimateCamera (CameraUpdateFactory.NewLatLngBounds (latLngBounds, Resources.DisplayMetrics.WidthPixels / 50));
						} catch (Exception ex) { GAService.GetGASInstance().TrackAppException("RunOnUiThread ShowTown " + ex.Message, ex); }
					});
				}
			}
		}

		/// <summary>
		/// Sorts _pharmacies in place by distance to the user, then fits the camera around the five
		/// nearest (or fewer) plus the user. Padding is a tenth of the screen width, so 1080 px
		/// gives 108 px. With no pharmacies the camera does not move.
		/// </summary>
		private void ShowNearbyPharmacies ()
		{
			if (GoogleMapHasLoaded) {
				if (Activity is IPharmaciesFragmentContainer pharmaciesFragmentContainer) {
					Activity.RunOnUiThread (() => {
						try {
							Sorts.ByDistanceTo (ref _pharmacies, pharmaciesFragmentContainer.PharmaciesFragment.Region.PreciseLocation);
							LatLngBounds.Builder builder = new LatLngBounds.Builder ();
							int countPharmacies = _pharmacies.Count > 5
								                      ? 5
								                      : _pharmacies.Count;
							if (countPharmacies > 0) {
								for (int i = 0; i < countPharmacies; i++) {
									builder.Include (_pharmacies [i].Location);
								}
								builder.Include (pharmaciesFragmentContainer.PharmaciesFragment.Region.PreciseLocation); // user's location should be visible always
								LatLngBounds bounds = builder.Build ();
								GoogleMap.AnimateCamera (CameraUpdateFactory.NewLatLngBounds (bounds, Resources.DisplayMetrics.WidthPixels / 10));
							}
						} catch (Exception ex) { GAService.GetGASInstance().TrackAppException("RunOnUiThread ShowNearbyPharmacies", ex); }
					});
				}
			}
		}

		/// <summary>
		/// Jumps to the point at DefaultZoom without animation.
		/// </summary>
		public void MoveCameraTo (LatLng latLng)
		{
			if (GoogleMapHasLoaded) {
				Activity.RunOnUiThread (() => {
					try {
						CameraUpdate cameraUpdate = CameraUpdateFactory.NewLatLngZoom (latLng, DefaultZoom);
						GoogleMap.MoveCamera (cameraUpdate);
					} catch (Exception ex) { GAService.GetGASInstance().TrackAppException("RunOnUiThread MoveCameraTo", ex); }
				});
			}
		}

		/// <summary>
		/// Clicks on a marker at the user marker's position are ignored. Other markers are mapped
		/// to their pharmacy, which goes to the pharmacies fragment.
		/// </summary>
		private void MarkerClick (object sender, GoogleMap.MarkerClickEventArgs e)
		{
			if (e?.Marker == null || LocationMarker != null && e.Marker.Position.Equals (LocationMarker.Position)) {
				return;
			}

			Marker marker = e.Marker;
			if (_pharmacyByMarker.TryGetValue (marker, out Pharmacy pharmacy) && pharmacy != null) {
				GAService.GetGASInstance().TrackAppEvent (GAEventCategory.PharmacyClick, "From map");
				((IPharmaciesFragmentContainer) Activity).PharmaciesFragment.ShowPharmacyInfo (pharmacy);
			}
		}

		/// <summary>
		/// Uses only the first rest, where the lower of its price and reserve price decides the
		/// icon. No rests or an unknown price return the fallback descriptor; otherwise each call
		/// generates a new bitmap.
		/// </summary>
		public static BitmapDescriptor GetIcon (Context context, Pharmacy pharmacy, List<Rest> pharmacyRests, BitmapDescriptor unknownPriceBitmapDescriptor)
		{
			Price lastPrice = null;
			if (pharmacyRests.Count > 0) {
				lastPrice = Price.Min (pharmacyRests [0].Price, pharmacyRests [0].ReservePrice);
			}
			if (lastPrice == null || lastPrice.IsUnknown) {
				return unknownPriceBitmapDescriptor;
			} else {
				return BitmapDescriptorFactory.FromBitmap (new PharmacyPriceMarkerIconGenerator (context, 0).MakeIcon (lastPrice.ToHtmlString ().FromHtml ()));
			}
		}

		/// <summary>
		/// Only for a precise place: shows the location button and stores the new marker in
		/// LocationMarker.
		/// </summary>
		public void AddCurrentLocationMarker ()
		{
			if (Activity is IPharmaciesFragmentContainer pharmaciesFragmentContainer && pharmaciesFragmentContainer.PharmaciesFragment.Region.IsPrecisePlace && GoogleMap != null) {
				Activity.RunOnUiThread (() => {
					try {
						_currentLocationFab.Visibility = ViewStates.Visible;
						LocationMarker = GoogleMap.AddMarker (new MarkerOptions ().SetPosition (pharmaciesFragmentContainer.PharmaciesFragment.Region.PreciseLocation).SetIcon (MarkerIcons [0]).Anchor (0.5f, 0.5f));
					} catch (Exception ex) {
						GAService.GetGASInstance().TrackAppException("AddCurrentLocationMarker " + ex.Message, ex);
					}
				});
			}
		}

		/// <summary>
		/// Hides the marker but keeps the reference, so LocationMarker stays non-null.
		/// </summary>
		public void RemoveCurrentLocationMarker ()
		{
			if (LocationMarker != null) {
				Activity.RunOnUiThread (() => {
					try {
						_currentLocationFab.Visibility = ViewStates.Gone;
						LocationMarker.Visible = false;
					} catch (Exception ex) { GAService.GetGASInstance().TrackAppException("RemoveCurrentLocationMarker", ex); }
				});
			}
		}

		/// <summary>
		/// Animates to the user's marker at DefaultZoom.
		/// </summary>
		private void CurrentLocationFab_Click (object sender, EventArgs e)
		{
			if (LocationMarker != null) {
				Activity.RunOnUiThread (() => {
					try {
						GoogleMap.AnimateCamera (CameraUpdateFactory.NewLatLngZoom (LocationMarker.Position, DefaultZoom));
					} catch (Exception ex) {
						GAService.GetGASInstance().TrackAppException("CurrentLocationFab_Click", ex);
					}
				});
			}
		}

		protected virtual void MapWasLoaded()
		{
			if (RenderedMap == false)
			{
				RenderedMap = true;
				MapRendered?.Invoke(this, EventArgs.Empty);
			}
		}
		#endregion
	}
}
