/*
 * Builds request URLs for the mobile API as plain strings; nothing here sends a request. Every
 * method starts from Domen, then appends an endpoint path and query parameters. String arguments
 * pass through WebUtility.UrlEncode, integers are appended as they are, and coordinates are
 * formatted with the invariant culture. Several endpoints serve fetch, add and delete alike: with
 * no parameters they fetch, with an id they add, and with remove=1 they delete.
 */
using System.Globalization;
using System.Net;
using Android.Gms.Maps.Model;
using Velrevel.shared.Classes;

namespace Velrevel.shared {
	public static class VelrevelUrlBuilder {
		/// <summary>
		/// The base is read on every access, so a change to VELREVEL_API_URL applies to the next
		/// URL built. A trailing slash is trimmed first, so a base ending in "/" still joins
		/// "/api/mobileapp/v2/" with a single slash. A built-in host is used when the variable is
		/// unset.
		/// </summary>
		private static string Domen => (System.Environment.GetEnvironmentVariable("VELREVEL_API_URL")?.TrimEnd('/') ?? "https://app.velrevel.ua") + "/api/mobileapp/v2/";

		/// <summary>
		/// Differs from TypeAhead only by the missing "ios/" path segment; both echo requestId back
		/// to the server.
		/// </summary>
		public static string TypeAheadOld(int requestId, string q) {
			string url = Domen + "gettypeahead/?request_id=" + requestId;
			url += "&q=" + WebUtility.UrlEncode(q);
			return url;
		}
		public static string TypeAhead(int requestId, string q) {
			string url = Domen + "ios/gettypeahead/?request_id=" + requestId;
			url += "&q=" + WebUtility.UrlEncode(q);
			return url;
		}

		public static string UkraineTowns() {
			return Domen + "getlisttown/";
		}

		public static string TypeAheadTown(int requestId, string q) {
			string url = Domen + "gettypeaheadtown/?request_id=" + requestId;
			url += "&q=" + WebUtility.UrlEncode(q);
			return url;
		}

		public static string TypeAheadAddress(int requestId, string q) {
			string url = Domen + "gettypeaheadaddress/?request_id=" + requestId;
			url += "&q=" + WebUtility.UrlEncode(q);
			return url;
		}

		public static string Pharmacies() {
			return Domen + "getpharmacy/";
		}
		/// <summary>
		/// Both values are URL-encoded, so an area id or sdt containing '&amp;' or spaces cannot
		/// split the query.
		/// </summary>
		public static string Pharmacies(string areaId, string sdt) {
			return Domen +
				"getpharmacybyarea/?" +
				"area_id=" + WebUtility.UrlEncode(areaId) + "&" +
				"sdt=" + WebUtility.UrlEncode(sdt);
		}
		/// <summary>
		/// These values choose the query parameter that Rests sends the search text under.
		/// </summary>
		public static class SearchType {
			public const int SearchTypeGoods = 0;
			public const int SearchTypeMedicalName = 1;
		}
		/// <summary>
		/// String values for the type argument of GetReservesHistory.
		/// </summary>
		public struct ReserveHistoryType {
			public static string Actual => "actual";
			public static string History => "history";
		}

		public static string Rests(Region region, int searchType, string q) {
			// Uses the precise point when there is one, else the midpoint of the region's corners.
			// For example, northeast (50.5, 30.6) and southwest (50.3, 30.4) give (50.4, 30.5).
			var center = region.IsPrecisePlace ? region.PreciseLocation :
				new LatLng((region.Northeast.Latitude + region.Southwest.Latitude) / 2,
					(region.Northeast.Longitude + region.Southwest.Longitude) / 2);
			// The invariant culture keeps a dot as the decimal separator, where a culture with a
			// comma would produce "50,4".
			var latitude = center.Latitude.ToString(CultureInfo.InvariantCulture);
			var longitude = center.Longitude.ToString(CultureInfo.InvariantCulture);
			// Goods and any unrecognised searchType send the text as q. SearchTypeMedicalName
			// sends the same argument as medicine_id instead.
			switch (searchType) {
				case SearchType.SearchTypeGoods:
					return Domen +
						"getrest/?" +
						"lat=" + latitude + "&" +
						"lon=" + longitude + "&" +
						"q=" + WebUtility.UrlEncode(q);
				case SearchType.SearchTypeMedicalName:
					return Domen +
						"getrest/?" +
						"lat=" + latitude + "&" +
						"lon=" + longitude + "&" +
						"medicine_id=" + WebUtility.UrlEncode(q);
				default:
					return Domen +
						"getrest/?" +
						"lat=" + latitude + "&" +
						"lon=" + longitude + "&" +
						"q=" + WebUtility.UrlEncode(q);
			}
		}

		/// <summary>
		/// Same choice of parameter as the region overload, but the location is given by area_id
		/// rather than coordinates.
		/// </summary>
		public static string Rests(string areaId, int searchType, string q) {
			switch (searchType) {
				case SearchType.SearchTypeGoods:
					return Domen +
						"getrestbyarea/?" +
						"area_id=" + WebUtility.UrlEncode(areaId) + "&" +
						"q=" + WebUtility.UrlEncode(q);
				case SearchType.SearchTypeMedicalName:
					return Domen +
						"getrestbyarea/?" +
						"area_id=" + WebUtility.UrlEncode(areaId) + "&" +
						"medicine_id=" + WebUtility.UrlEncode(q);
				default:
					return Domen +
						"getrestbyarea/?" +
						"area_id=" + WebUtility.UrlEncode(areaId) + "&" +
						"q=" + WebUtility.UrlEncode(q);
			}
		}
		
		/// <summary>
		/// Targets the same getrest endpoint as the search overload, but filters by a numeric
		/// dosage id instead of text.
		/// </summary>
		public static string Rests(Region region, int dosageId) {
			var center = region.IsPrecisePlace ? region.PreciseLocation :
				new LatLng((region.Northeast.Latitude + region.Southwest.Latitude) / 2,
					(region.Northeast.Longitude + region.Southwest.Longitude) / 2);
			var latitude = center.Latitude.ToString(CultureInfo.InvariantCulture);
			var longitude = center.Longitude.ToString(CultureInfo.InvariantCulture);
			return Domen +
				   "getrest/?" +
				   "lat=" + latitude + "&" +
				   "lon=" + longitude + "&" +
				   "dosage_id=" + dosageId;
		}

		public static string Rests(string areaId, int dosageId) {
			return Domen +
				   "getrestbyarea/?" +
				   "area_id=" + WebUtility.UrlEncode(areaId) + "&" +
				   "dosage_id=" + dosageId;
		}

		/// <summary>
		/// Each of these endpoints has two overloads: one takes a string medicine id that is
		/// encoded, the other an int dosage id appended as is.
		/// </summary>
		public static string Instruction(string medicineId) {
			return Domen +
				"getinstruction/?&" +
				"medicine_id=" + WebUtility.UrlEncode(medicineId);
		}

		public static string Instruction(int dosageId) {
			return Domen +
				   "getinstruction/?&" +
				   "dosage_id=" + dosageId;
		}

		public static string Dosages(string medicineId) {
			return Domen +
				"getdosage/?&" +
				"medicine_id=" + WebUtility.UrlEncode(medicineId);
		}

		public static string Analogues(string medicineId) {
			return Domen +
				"getanalogs/?&" +
				"medicine_id=" + WebUtility.UrlEncode(medicineId);
		}
		public static string Analogues(int dosageId) {
			return Domen +
				"getanalogs/?&" +
				"dosage_id=" + dosageId;
		}

		/// <summary>
		/// Longitude is written before latitude here, unlike the Rests URLs.
		/// </summary>
		public static string Region(LatLng latLng) {
			return Domen + 
				"getregion/?" +
				"lon=" + latLng.Longitude.ToString(CultureInfo.InvariantCulture) + "&" +
				"lat=" + latLng.Latitude.ToString(CultureInfo.InvariantCulture);
		}

		public static string Address(LatLng latLng) {
			// Reuses the region URL and adds getaddress=1, so addresses come from the same
			// getregion endpoint.
			return Region(latLng) + "&getaddress=1";
		}

		public static string Info() {
			return Domen + "getinfo/";
		}

		public static string Hint(int requestId, string q) {
			string url = Domen + "gethint/?request_id=" + requestId;
			url += "&q=" + WebUtility.UrlEncode(q);
			return url;
		}

		public static string AuthorizeEmail(string email, string password, bool registration = false) {
			return Domen +
				"authorize/?" +
				"email=" + WebUtility.UrlEncode(email) + "&" +
				"password=" + WebUtility.UrlEncode(password) + "&" +
				"registration=" + System.Convert.ToInt32(registration);
		}

		public static string AuthorizeEmail(string email, string password, string phoneNumber, bool registration = false) {
			return Domen +
				"authorize/?" +
				"email=" + WebUtility.UrlEncode(email) + "&" +
				"password=" + WebUtility.UrlEncode(password) + "&" +
				"phone=" + WebUtility.UrlEncode(phoneNumber) + "&" +
				"registration=" + System.Convert.ToInt32(registration);
		}

		/// <summary>
		/// All sign-in variants share the authorize endpoint; the network parameter selects
		/// Facebook or Google. The overloads with phoneNumber add it as a phone parameter.
		/// </summary>
		public static string AuthorizeFacebook(string token, string userId) {
			return Domen +
				"authorize/?" +
				"network=facebook&" +
				"token=" + WebUtility.UrlEncode(token) + "&" +
				"networkUserId=" + WebUtility.UrlEncode(userId);
		}

		public static string AuthorizeFacebook(string phoneNumber, string token, string userId) {
			return Domen +
				"authorize/?" +
				"network=facebook&" +
				"phone=" + WebUtility.UrlEncode(phoneNumber) + "&" +
				"token=" + WebUtility.UrlEncode(token) + "&" +
				"networkUserId=" + WebUtility.UrlEncode(userId);
		}

		public static string AuthorizeGoogle(string token) {
			return Domen +
				"authorize/?" +
				"network=google&" +
				"token=" + WebUtility.UrlEncode(token);
		}

		public static string AuthorizeGoogle(string token, string phoneNumber) {
			return Domen +
				"authorize/?" +
				"network=google&" +
				"phone=" + WebUtility.UrlEncode(phoneNumber) + "&" + 
				"token=" + WebUtility.UrlEncode(token);
		}

		public static string GetFavoritePharmacies() {
			return Domen + "favoritepharmacy/";
		}

		/// <summary>
		/// With the default comment, the URL still carries an empty "comment=" value.
		/// </summary>
		public static string AddFavoritePharmacy(int sn, string comment = "") {
			return Domen +
				"favoritepharmacy/?" +
				"&sn=" + sn +
				"&comment=" + WebUtility.UrlEncode(comment);
		}

		public static string RemoveFavoritePharmacy(int sn) {
			return Domen +
				"favoritepharmacy/?" +
				"&sn=" + sn +
				"&remove=" + 1;
		}

		public static string RemindPass(string email) {
			return Domen +
				"RemindPass/?" +
				"email=" + WebUtility.UrlEncode(email);
		}

		public static string GetSearchGoodsHistory() {
			return Domen + "SearchGoodsHistory/";
		}
		public static string AddToSearchGoodsHistory(string query) {
			return Domen +
				"SearchGoodsHistory/?" +
				"&query=" + WebUtility.UrlEncode(query);
		}
		public static string RemoveFromSearchGoodsHistory(string query) {
			return Domen +
				"SearchGoodsHistory/?" +
				"&query=" + WebUtility.UrlEncode(query) + "&" +
				"remove=" + 1;
		}
		/// <summary>
		/// Sends remove=1 with no query, unlike RemoveFromSearchGoodsHistory, which names the query
		/// to drop.
		/// </summary>
		public static string ClearSearchGoodsHistory() {
			return Domen +
				"SearchGoodsHistory/?" +
				"&remove=" + 1;
		}

		public static string GetReservesHistory(string type) {
			return Domen +
				"reservehistory/?" +
				"&type=" + WebUtility.UrlEncode(type);
		}
		public static string RemoveFromReservesHistory(string reserveid) {
			return Domen +
				"reservehistory/?" +
				"&reserveid=" + WebUtility.UrlEncode(reserveid) + "&" +
				"remove=" + 1;
		}
		/// <summary>
		/// Sends check=1 in place of the type parameter that GetReservesHistory uses.
		/// </summary>
		public static string GetUnredeemedReservesHistory() {
			return Domen +
				"reservehistory/?" +
				"&check=" + 1;
		}

		public static string Reserve() {
			return Domen + "reserve/";
		}

		public static string ServerTime() {
			return Domen + "getservertime/";
		}

		public static string ABTest() {
			return Domen + "getabtest/";
		}

		public static string GetFavoriteGoods() {
			return Domen + "favoritegood/";
		}
		/// <summary>
		/// The good's identifier goes in the url query parameter.
		/// </summary>
		public static string AddFavoriteGood(string id) {
			return Domen +
				"favoritegood/?" +
				"&url=" + WebUtility.UrlEncode(id);
		}
		public static string RemoveFavoriteGood(string id) {
			return Domen +
				"favoritegood/?" +
				"&url=" + WebUtility.UrlEncode(id) + "&" +
				"remove=" + 1;
		}

		/// <summary>
		/// With no parameters this endpoint fetches user data; the Change methods below reuse it
		/// and add name, phone or password parameters.
		/// </summary>
		public static string GetUserData() {
			return Domen + "edituserdata/";
		}

		public static string ChangeUserName(string name) {
			return Domen +
				"edituserdata/?" +
				"&name=" + WebUtility.UrlEncode(name);
		}

		public static string ChangeUserPhone(string phone) {
			return Domen + 
				"edituserdata/?" +
				"&phone=" + WebUtility.UrlEncode(phone);
		}
		
		public static string ChangeUserNameAndPhone(string name, string phone) {
			return Domen + 
				"edituserdata/?" +
				"&name=" + WebUtility.UrlEncode(name) + "&" +
				"phone=" + WebUtility.UrlEncode(phone);
		}
		
		/// <summary>
		/// The old and new passwords are each URL-encoded in the query string.
		/// </summary>
		public static string ChangePassword(string passold, string passnew) {
			return Domen +
				"edituserdata/?" +
				"&passold=" + WebUtility.UrlEncode(passold) + "&" +
				"passnew=" + WebUtility.UrlEncode(passnew);
		}
	}
}
