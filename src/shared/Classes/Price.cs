/*
 * Holds a price as a double plus integral and fractional digit strings, so prices can be sorted by
 * value and shown with the fraction styled apart. The string constructor accepts a comma or a dot
 * as the separator and falls back to the -1 unknown state when parsing fails. The double
 * constructor derives both strings by arithmetic. Unknown prices sort after known ones.
 */
using System;
using System.Globalization;
using Velrevel.shared.Converters;
using Newtonsoft.Json;


namespace Velrevel.shared.Classes
{
	[JsonConverter(typeof(PriceConverter))]
	public class Price : IComparable<Price>
	{
		public const double UnknownValue = -1d;
		public const string UnknownValueString = "-1";


		/* ------------------------------------------------------ */


		/// <summary>
		///     Значение цены. (400,25)
		/// </summary>
		public double Value { get; private set; }


		/// <summary>
		///   Целая часть цены. (400)
		/// </summary>
		public string IntegralPart { get; private set; }


		/// <summary>
		///     Дробная часть цены. (25)
		/// </summary>
		public string FractionalPart { get; private set; }


		/// <summary>
		///   Цена неизвестна или не задана.
		/// </summary>
		public bool IsUnknown { get; private set; }


		/* ------------------------------------------------------ */


		/// <summary>
		///     Init with string.
		/// </summary>
		/// <param name="valueString">String value like '19,99'.</param>
		public Price(string valueString)
		{
		    try
		    {
                if (string.IsNullOrWhiteSpace(valueString))
                {
                    Value = UnknownValue;
                    IntegralPart = UnknownValueString;
                    FractionalPart = UnknownValueString;
                    IsUnknown = true;
                }
                else if (valueString.Contains(","))
                {
                    // Only the first two comma pieces are used, and they are kept verbatim: "12,5"
                    // gives Value 12.5 but FractionalPart "5", and "1,2,3" reads as 1.2. A lone
                    // "," builds ".", which fails to parse and lands in the catch.
                    var parts = valueString.Split(','); // "12,34"
                    var decimalSeparatedBy = parts[0] + "." + parts[1]; //12.34

                    Value = Double.Parse(decimalSeparatedBy, CultureInfo.InvariantCulture);
                    IntegralPart = parts[0];
                    FractionalPart = parts[1];
                    IsUnknown = false;
                }
                else
                {
                    // Text with a dot or with no separator parses here with the invariant culture.
                    // The cents are rounded before the int cast to absorb floating-point error:
                    // for "12.34", 0.3399…×100 gives 33.99…, which rounds to 34 and formats as
                    // "34", where a bare cast would give "33". Whole numbers get "00".
                    Value = Double.Parse(valueString, CultureInfo.InvariantCulture);
                    IntegralPart = Math.Truncate(Value).ToString();
                    FractionalPart = ((int) Math.Round((Value - Math.Truncate(Value)) * 100, 2)).ToString("D2");
                    // Only the exact text "-1" marks the price unknown; "-1.00" parses to the same
                    // value but stays known.
                    IsUnknown = valueString == UnknownValueString;
                }
            }
            catch
		    {  // handle values from the server that cannot be parsed
		        // Any parse failure, such as non-numeric text, gives the same unknown state as
		        // empty input.
		        Value = UnknownValue;
		        IntegralPart = UnknownValueString;
		        FractionalPart = UnknownValueString;
                IsUnknown = true;
            }
		}


		/// <summary>
		///     Init with double.
		/// </summary>
		/// <param name="value">Double value.</param>
		public Price(double value)
		{
			Value = value;
			IntegralPart = Math.Truncate(Value).ToString();
			FractionalPart = ((int)Math.Round((Value - Math.Truncate(Value)) * 100, 2)).ToString("D2");
			IsUnknown = value == UnknownValue;
		}
		
		/// <summary>
		/// Takes already derived parts without recomputing them, and nothing checks that they
		/// agree.
		/// </summary>
		public Price(double value, string integralPart, string fractionalPart, bool isUnknown)
		{
			Value = value;
		    IntegralPart = integralPart;
            FractionalPart = fractionalPart;
            IsUnknown = isUnknown;
		}



		/* ------------------------------------------------------ */
		
		public int CompareTo(Price other)
		{
			// A null other sorts after this instance. Unknown prices sort after known ones and tie
			// with each other.
			if (other == null)
				return -1;

			if (IsUnknown && other.IsUnknown)
				return 0;

			if (IsUnknown)
				return 1;

			if (other.IsUnknown)
				return -1;

			return Value.CompareTo(other.Value);
		}


		public static bool operator >(Price p1, Price p2)
		{
			return p1.CompareTo(p2) == 1;
		}


		public static bool operator <(Price p1, Price p2)
		{
			return p1.CompareTo(p2) == -1;
		}


		public static Price Min(Price val1, Price val2)
		{
			// Returns val2 only when val1 is strictly greater, so a tie keeps val1. Min(unknown,
			// 10) returns 10.
			return val1 > val2? val2 : val1;
		}
	

		/* ------------------------------------------------------ */


		public override string ToString()
		{
			return IntegralPart + "." + FractionalPart;
		}
		
		public string ToHtmlString()
		{
			return IntegralPart + ".<small>" + FractionalPart + "</small>";
		}

		public string ToHtmlStringBefore(string text)
		{
			return IntegralPart + ".<small>" + FractionalPart + "</small> "+ text;
		}

		public string ToHtmlStringAfter(string text)
		{
			return text + " " + IntegralPart + ".<small>" + FractionalPart + "</small>";
		}

		/* ------------------------------------------------------ */
	}
}
