using System;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Velrevel.shared.Classes;

namespace Velrevel.shared.Converters
{
	/// <summary>
	/// A MedicineItem as the JSON array [id, name, name ru, name uk]; Newtonsoft then writes
	/// every MedicineItem, dictionary key or not, as that string.
	/// </summary>
	[Android.Runtime.Preserve(AllMembers = true)]
	public class MedicineItemConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			var values = JArray.Parse((string)value);
			return new MedicineItem
			{
				MedicineId = (string)values[0],
				MedicineName = new MultilingualProperty { Value = (string)values[1], ValueRU = (string)values[2], ValueUK = (string)values[3] }
			};
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			var medicineItem = (MedicineItem)value;
			return new JArray(medicineItem.MedicineId, medicineItem.MedicineName?.Value, medicineItem.MedicineName?.ValueRU, medicineItem.MedicineName?.ValueUK).ToString(Formatting.None);
		}
	}
}
