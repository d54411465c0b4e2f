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
		/// A deep copy through a JSON round trip; only members Newtonsoft serializes survive, and
		/// type details of polymorphic members may be lost.
		/// </summary>
		public static T Clone<T>(T source)
		{
			var serialized = JsonConvert.SerializeObject(source);
			return JsonConvert.DeserializeObject<T>(serialized);
		}

		/// <summary>
		/// Copies each writable property of target from a same-named property on source; pred
		/// receives the value and name and can veto a copy. A matching name with an incompatible
		/// type throws on SetValue.
		/// </summary>
		public static T Map<T, TU>(T target, TU source, Func<object, string, bool> pred = null) where T : class
		{
			var sourceProperties = target.GetType().GetProperties().ToList();
			foreach (var sourceProperty in sourceProperties)
			{
				var destProperty = source.GetType().GetProperty(sourceProperty.Name);

				if (destProperty != null)
				{
					if (sourceProperty.CanWrite)
					{
						var val = destProperty.GetValue(source, null);
						if (pred == null || pred(val, sourceProperty.Name))
							target.GetType().GetProperty(sourceProperty.Name).SetValue(target, val, null);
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

		/// <summary>
		/// Uses the current culture for lowercasing; a null email throws.
		/// </summary>
		public static string NormalizeEmail(this string email)
		{
			return email.ToLower().Trim();
		}
	}
}
