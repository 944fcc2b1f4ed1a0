/*
 * Turns enum values into display text for binding. A DescriptionAttribute wins; otherwise the
 * member name is split at capitals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace FileJuggler.ViewModels
{
	public static class EnumHelper
	{
		/// <summary>
		/// For example, a member named FileSizeLimit with no attribute becomes "File size limit":
		/// each capital after the first character gets a leading space and is lowercased. The value
		/// must match a declared member name, because the field is looked up by ToString().
		/// </summary>
		public static string GetDescription(Enum enumValue)
		{
			object[] attributes = enumValue.GetType().GetField(enumValue.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false);
			if (attributes.Any() == false)
			{
				string original = enumValue.ToString();
				string final = "";

				for (int i = 0; i < original.Length; i++)
				{
					if (i > 0 && Char.IsUpper(original[i]))
					{
						final += (" " + original[i].ToString()).ToLower();
					}
					else
					{
						final += original[i].ToString();
					}
				}

				return final;
			}
			else
			{
				return (attributes.First() as DescriptionAttribute).Description;
			}
		}

		/// <summary>
		/// An iterator: the enum check and the description lookups run only when the result is
		/// enumerated, yielding one pair per value in Enum.GetValues order.
		/// </summary>
		public static IEnumerable<EnumValueDescription> GetAllValuesAndDescription<EnumType>()
		{
			if (!typeof(EnumType).IsEnum)
			{
				throw new ArgumentException("EnumType must be an Enumeration type");
			}

			foreach (var item in Enum.GetValues(typeof(EnumType)))
			{
				yield return new EnumValueDescription()
				{
					Description = GetDescription((Enum)item),
					Value = ((Enum)item)
				};
			}
		}
	}

	/// <summary>
	/// Value holds the boxed enum and Description its display text; both are typed as object for
	/// binding.
	/// </summary>
	public class EnumValueDescription
	{
		public object Value { get; set; }
		public object Description { get; set; }
	}
}
