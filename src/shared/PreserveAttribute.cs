/*
 * Defines a marker attribute usable on types, constructors, methods, properties, fields and
 * events, with two public boolean fields that default to false.
 */
using System;

namespace Velrevel.shared
{
	[System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct | System.AttributeTargets.Constructor | System.AttributeTargets.Method | System.AttributeTargets.Property | System.AttributeTargets.Field | System.AttributeTargets.Event)]
	public sealed class PreserveAttribute : System.Attribute
	{
		public bool AllMembers;

		public bool Conditional;
	}
}
