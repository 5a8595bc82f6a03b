/*
 * Builds Google Maps URLs and performs JSON web requests for the Android app. Each request from
 * FetchWebRequestAsync carries the SHA-1 fingerprint of the app's signing certificate.
 * GetCertificateSHA1Fingerprint reads that certificate from the package manager, and
 * ByteArrayToHexFormatted turns the digest into colon-separated hex using the shared HexTbl
 * lookup. DirectionsURL and Geocode only format strings and make no network call.
 */
using System;
using System.IO;
using System.Json;
using System.Net;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Maps.Model;
using Plugin.Multilingual;
using Velrevel.shared;

namespace Velrevel.droid.Classes
{
	public static class AndroidUrlBuilder
	{
		/// <summary>
		/// Sends a GET, or a POST of the body when one is given, with the app's signing-certificate
		/// fingerprint and the user's language as headers, then parses the body as JSON. Timeouts
		/// and other WebExceptions reach the caller. Any other failure is reported to GAService and
		/// returns an empty-string JsonValue instead of throwing.
		/// </summary>
		public static async Task<JsonValue> FetchWebRequestAsync(Context context, string url, string userId = null, string body = null)
		{
			var httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(url));
			httpWebRequest.ContentType = "application/json";
			httpWebRequest.Method = "GET";
			httpWebRequest.AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip;
			// The fingerprint is recomputed on every call. If any step fails, the header carries
			// the fallback string and the request still goes out.
			httpWebRequest.Headers.Add("Authorization-Token", GetCertificateSHA1Fingerprint(context));
			httpWebRequest.Headers.Add("UserLanguage", context.GetLanguage());
			if (userId != null)
				httpWebRequest.Headers.Add("UserId", userId);
			if (body != null)
			{
				// The method must be switched before the request stream is opened. Disposing the
				// writer closes the stream, so the whole body is sent before GetResponseAsync. As
				// a result, the time limit below does not cover writing the body.
				httpWebRequest.Method = "POST";
				using (var writer = new StreamWriter(await httpWebRequest.GetRequestStreamAsync()))
					await writer.WriteAsync(body);
			}

			try
			{
				var getResponseTask = httpWebRequest.GetResponseAsync();
				var millisecondsTimeout = 10000;
				// Races the response against a 10000 ms delay, so a server slower than 10 seconds
				// produces the timeout WebException below.
				var timeProcess = Task.WhenAny(getResponseTask, Task.Delay(millisecondsTimeout));

				if (await timeProcess == getResponseTask)
				{
					// The task has already completed here, so the await does not wait; unlike Result,
					// it rethrows a WebException as it is, for the catch below to pass on.
					var result = await getResponseTask;

					try
					{
						Stream stream = result.GetResponseStream();

						try
						{
							// JsonValue.Load is synchronous, so parsing runs on a thread-pool
							// thread. A body that is not valid JSON lands in the catch below.
							return await Task.Run(() => JsonValue.Load(stream));
						}
						catch (Exception ex)
						{
							GAService.GetGASInstance().TrackAppException($"Loading json from stream {ex.Message}", ex);
							// The empty string converts implicitly to a JsonValue, so callers get
							// a string value rather than null and must check for it.
							return "";
						}
						finally
						{
							if (stream != null)
								stream.Dispose();
						}
					}
					catch (Exception ex)
					{
						GAService.GetGASInstance().TrackAppException($"Getting stream from webresponse {ex.Message}", ex);
						return "";
					}
				}
				else
				{
					// The Timeout status and WebException type let the next catch pass this on
					// unlogged, together with real network errors.
					throw new WebException("Request timed out", WebExceptionStatus.Timeout);
				}
			}
			catch (WebException)
			{
				throw;
			}
			catch (Exception ex)
			{
				GAService.GetGASInstance().TrackAppException($"Getting response from webrequest {ex.Message}", ex);
				return "";
			}
		}

		/// <summary>
		/// Copies the rest of a stream into a byte array in 16 KB chunks until Read returns 0. The
		/// input stream is left open.
		/// </summary>
		private static byte[] StreamToByteArray(Stream input)
		{
			byte[] buffer = new byte[16 * 1024];
			using (MemoryStream ms = new MemoryStream())
			{
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					ms.Write(buffer, 0, read);
				}
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Every stage has its own catch that logs to GAService and returns the fallback string.
		/// The result is therefore either an uppercase colon-separated SHA-1 (59 characters for the
		/// 20-byte digest) or that fallback.
		/// </summary>
		private static string GetCertificateSHA1Fingerprint(Context context)
		{
			PackageManager pm = context.PackageManager;
			string packageName = context.PackageName;
			PackageInfoFlags flags = PackageInfoFlags.Signatures;
			PackageInfo packageInfo = null;

			string errorString = "Error-Getting-SHA1";

			try
			{
				packageInfo = pm.GetPackageInfo(packageName, flags);
			}
			catch (PackageManager.NameNotFoundException e)
			{
				GAService.GetGASInstance().TrackAppException("Getting SHA1: Getting Package Info", e);
				return errorString;
			}

			// Only the first signing certificate is used; the Signatures flag above is what fills
			// this array.
			Stream input = new MemoryStream(packageInfo.Signatures[0].ToByteArray());

			Java.Security.Cert.CertificateFactory cf = null;
			try
			{
				cf = Java.Security.Cert.CertificateFactory.GetInstance("X509");
			}
			catch (Java.Security.Cert.CertificateException e)
			{
				GAService.GetGASInstance().TrackAppException("Getting SHA1: Certificate Exception (Getting instance of X509 Certificate)", e);
				return errorString;
			}

			Java.Security.Cert.X509Certificate c = null;
			try
			{
				c = (Java.Security.Cert.X509Certificate)cf.GenerateCertificate(input);
			}
			catch (Java.Security.Cert.CertificateException e)
			{
				GAService.GetGASInstance().TrackAppException("Getting SHA1: Certificate Exception (Generating X509 Certificate)", e);
				return errorString;
			}

			string sha1 = null;
			try
			{
				// Hashes the DER encoding of the parsed X.509 certificate.
				sha1 = ByteArrayToHexFormatted(Java.Security.MessageDigest.GetInstance("SHA1").Digest(c.GetEncoded()));
			}
			catch (Java.Security.NoSuchAlgorithmException e)
			{
				GAService.GetGASInstance().TrackAppException("Getting SHA1: No Such Algorithm Exception", e);
				return errorString;
			}
			catch (Java.Security.Cert.CertificateEncodingException e)
			{
				GAService.GetGASInstance().TrackAppException("Getting SHA1: Certificate Encoding Exception", e);
				return errorString;
			}

			return sha1;
		}

		/// <summary>
		/// There is one uppercase two-digit entry per byte value; for example, 10 maps to "0A" and
		/// 255 to "FF".
		/// </summary>
		private static string[] HexTbl = Enumerable.Range(0, 256).Select(v => v.ToString("X2")).ToArray();
		/// <summary>
		/// Joins the hex pairs with ':' and adds no trailing separator, so {0x0A, 0xFF} gives
		/// "0A:FF".
		/// </summary>
		private static string ByteArrayToHexFormatted(byte[] array)
		{
			var s = new StringBuilder(array.Length * 2);

			for (int i = 0; i < array.Length; i++)
			{
				var val = HexTbl[array[i]];
				int len = val.Length;

				if (len == 1)
				{
					val = "0" + val;
				}

				if (len > 2)
				{
					val = val.Substring(len - 2, len);
				}

				s.Append(val.ToUpper());
				if (i < array.Length - 1)
				{
					s.Append(':');
				}
			}

			return s.ToString();
		}

		/// <summary>
		/// Concatenates hex pairs with no separator, so {1, 171} gives "01AB".
		/// </summary>
		private static string ToHex(this System.Collections.Generic.IEnumerable<byte> array)
		{
			var sb = new StringBuilder();
			foreach (var b in array)
				sb.Append(HexTbl[b]);
			return sb.ToString();
		}

		private static string ToHex(this byte[] array)
		{
			var sb = new StringBuilder(array.Length * 2);
			foreach (var b in array)
				sb.Append(HexTbl[b]);
			return sb.ToString();
		}

		/// <summary>
		/// Coordinates are formatted with the current culture's ToString and then passed through
		/// ComaToDot.
		/// </summary>
		public static string DirectionsURL(LatLng destination)
		{
			var lat = destination.Latitude.ToString();
			var lng = destination.Longitude.ToString();
			return $"https://www.google.com/maps/dir/?api=1&destination={lat.ComaToDot()},{lng.ComaToDot()}";
		}

		/// <summary>
		/// The address is URL-encoded and results are limited to country UA. The language and the
		/// API key come from the context.
		/// </summary>
		public static string Geocode(Context context, string address)
		{
			return $"https://maps.googleapis.com/maps/api/geocode/json?address={WebUtility.UrlEncode(address)}&components=country:UA&language={context.GetLanguage()}&key={context.Resources.GetString(Resource.String.google_maps_key)}";
		}
	}
}
