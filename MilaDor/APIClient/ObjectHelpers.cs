/*
 * Provides small reflection and JSON helpers: a deep copy by JSON round trip, copying same-named
 * properties between objects, dumping an object to a string through ObjectDumper, and lower-casing
 * and trimming email addresses.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using System.Reflection;
using System.Linq;
using System.Text;

namespace MilaDor.APIClient
{
	public static class ObjectHelpers
	{
		/// <summary>
		/// Only what Newtonsoft.Json serializes survives the copy.
		/// </summary>
		public static T Clone<T>(T source)
		{
			var serialized = JsonConvert.SerializeObject(source);
			return JsonConvert.DeserializeObject<T>(serialized);
		}

		/// <summary>
		/// Matches properties by name on the runtime types of both objects. If given, pred sees
		/// each value and property name and can skip that property. A value whose type doesn't fit
		/// the target property makes SetValue throw.
		/// </summary>
		public static T Map<T, TU>(T target, TU source, Func<object, string, bool> pred = null) where T : class
		{
			var targetProperties = target.GetType().GetProperties().ToList();
			foreach (var targetProperty in targetProperties)
			{
				var sourceProperty = source.GetType().GetProperty(targetProperty.Name);

				if (sourceProperty != null)
				{
					if (targetProperty.CanWrite)
					{
						var val = sourceProperty.GetValue(source, null);
						if (pred == null || pred(val, targetProperty.Name))
							target.GetType().GetProperty(targetProperty.Name).SetValue(target, val, null);
					}
				}
			}
			return target;
		}

		public static string Dump(object obj)
		{
			var sb = new StringBuilder();
			var sw = new StringWriter(sb);
			ObjectDumper.Write(obj, 0, sw);
			return sb.ToString();
		}

		public static string NormalizeEmail(this string email)
		{
			return email.ToLower().Trim();
		}
	}
}
