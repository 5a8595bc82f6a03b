/*
 * Serializes Google Maps LatLng values as a JSON object with lat and lng keys and reads them back.
 * Preserve keeps the members from being removed by the Xamarin linker.
 */
using System;
using System.Linq;
using Android.Gms.Maps.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Velrevel.shared.Converters
{
	[Android.Runtime.Preserve(AllMembers = true)]
	public class LatLngConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(LatLng).IsAssignableFrom(objectType);
		}


		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			var jObject = JObject.Load(reader);
			var properties = jObject.Properties().ToList();

			// Reads the first two properties by position, not by name; any other property count
			// yields 0,0.
			if (properties.Count == 2)
				return new LatLng((double)properties[0].Value, (double)properties[1].Value);
			
			return new LatLng(0.0, 0.0);
		}


		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// A value that is not a LatLng leaves latlng null and throws on first use.
			var latlng = value as LatLng;

			writer.WriteStartObject();

			writer.WritePropertyName("lat");
			serializer.Serialize(writer, latlng.Latitude);
			writer.WritePropertyName("lng");
			serializer.Serialize(writer, latlng.Longitude);

			writer.WriteEndObject();
		}
	}
}
