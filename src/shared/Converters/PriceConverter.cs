/*
 * Writes a Price as a compact JSON object whose keys v, i, f and u hold its four properties. It
 * reads that object back through the four-argument constructor, so no price string is parsed
 * again.
 */
using System;
using System.Linq;
using Velrevel.shared.Classes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Velrevel.shared.Converters
{
	[Android.Runtime.Preserve(AllMembers = true)]
	public class PriceConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return typeof(Price).IsAssignableFrom(objectType);
		}


		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
				return null;

			var jObject = JObject.Load(reader);
			var properties = jObject.Properties().ToList();

			// Properties are read by position in the order WriteJson writes them, not by key; an
			// object with fewer than four properties throws.
			return new Price((double) properties[0].Value, (String) properties[1].Value, (String) properties[2].Value, (Boolean) properties[3].Value);
		}


		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var price = (Price)value;

			writer.WriteStartObject();

			writer.WritePropertyName("v");
			serializer.Serialize(writer, price.Value);
			writer.WritePropertyName("i");
			serializer.Serialize(writer, price.IntegralPart);
			writer.WritePropertyName("f");
			serializer.Serialize(writer, price.FractionalPart);
			writer.WritePropertyName("u");
			serializer.Serialize(writer, price.IsUnknown);

			writer.WriteEndObject();
		}
	}
}
