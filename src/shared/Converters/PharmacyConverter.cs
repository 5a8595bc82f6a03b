using System;
using System.ComponentModel;
using System.Globalization;
using Velrevel.shared.Classes;

namespace Velrevel.shared.Converters
{
	/// <summary>
	/// A Pharmacy as its own "|||||" string form; Newtonsoft then writes every Pharmacy that way.
	/// </summary>
	[Android.Runtime.Preserve(AllMembers = true)]
	public class PharmacyConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			return new Pharmacy((string)value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			return value.ToString();
		}
	}
}
