/*
 * Writes a readable text dump of an object graph to a TextWriter, one indented line per value. The
 * static Write overloads create a dumper that holds the target writer and a depth limit, then call
 * WriteObject. Simple values print directly and collections print item by item. Other objects
 * print their public fields and properties on one line, then recurse into their reference-typed
 * members. level counts the current nesting and depth caps it, while pos tracks the column so
 * WriteTab can align members to 8-character stops.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace MilaDor.APIClient
{
	public class ObjectDumper
	{
		private TextWriter writer;
		/// <summary>
		/// The column count since the last WriteLine; only Write and WriteLine update it, so
		/// indentation written by WriteIndent is not counted.
		/// </summary>
		private int pos;
		private int level;
		private int depth;

		/// <summary>
		/// With depth 0, members are shown only as "{ }" or "..." and never expanded.
		/// </summary>
		public static void Write(object element)
		{
			Write(element, 0);
		}

		public static void Write(object element, int depth)
		{
			Write(element, depth, Console.Out);
		}

		public static void Write(object element, int depth, TextWriter log)
		{
			ObjectDumper dumper = new ObjectDumper(depth);
			dumper.writer = log;
			dumper.WriteObject(null, element);
		}

		ObjectDumper(int depth)
		{
			this.depth = depth;
		}

		void Write(string s)
		{
			if (s != null)
			{
				writer.Write(s);
				pos += s.Length;
			}
		}

		void WriteIndent()
		{
			for (int i = 0; i < level; i++)
				writer.Write("  ");
		}

		void WriteLine()
		{
			writer.WriteLine();
			pos = 0;
		}

		void WriteTab()
		{
			Write("  ");
			// Pads to the next multiple of 8 after at least two spaces: from column 5, two spaces
			// reach 7 and one more reaches 8.
			while (pos % 8 != 0)
				Write(" ");
		}

		void WriteObject(string prefix, object element)
		{
			if (element == null || element is ValueType || element is string)
			{
				WriteIndent();
				Write(prefix);
				WriteValue(element);
				WriteLine();
			}
			else
			{
				IEnumerable enumerableElement = element as IEnumerable;
				if (enumerableElement != null)
				{
					foreach (object item in enumerableElement)
					{
						// A nested collection gets a "..." line and is expanded one level deeper
						// only while level is below depth; other items print at the current level.
						if (item is IEnumerable && !(item is string))
						{
							WriteIndent();
							Write(prefix);
							Write("...");
							WriteLine();
							if (level < depth)
							{
								level++;
								WriteObject(prefix, item);
								level--;
							}
						}
						else
						{
							WriteObject(prefix, item);
						}
					}
				}
				else
				{
					MemberInfo[] members = element.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance);
					WriteIndent();
					Write(prefix);
					bool propWritten = false;
					foreach (MemberInfo m in members)
					{
						FieldInfo f = m as FieldInfo;
						PropertyInfo p = m as PropertyInfo;
						if (f != null || p != null)
						{
							if (propWritten)
							{
								WriteTab();
							}
							else
							{
								propWritten = true;
							}
							Write(m.Name);
							Write("=");
							Type t = f != null ? f.FieldType : p.PropertyType;
							// Only value types and strings print inline; collections show "..."
							// and other objects "{ }", and their contents are expanded in the
							// second pass below.
							if (t.IsValueType || t == typeof(string))
							{
								WriteValue(f != null ? f.GetValue(element) : p.GetValue(element, null));
							}
							else
							{
								if (typeof(IEnumerable).IsAssignableFrom(t))
								{
									Write("...");
								}
								else
								{
									Write("{ }");
								}
							}
						}
					}
					if (propWritten) WriteLine();
					if (level < depth)
					{
						foreach (MemberInfo m in members)
						{
							FieldInfo f = m as FieldInfo;
							PropertyInfo p = m as PropertyInfo;
							if (f != null || p != null)
							{
								Type t = f != null ? f.FieldType : p.PropertyType;
								if (!(t.IsValueType || t == typeof(string)))
								{
									object value = f != null ? f.GetValue(element) : p.GetValue(element, null);
									if (value != null)
									{
										level++;
										WriteObject(m.Name + ": ", value);
										level--;
									}
								}
							}
						}
					}
				}
			}
		}

		void WriteValue(object o)
		{
			if (o == null)
			{
				Write("null");
			}
			else if (o is DateTime)
			{
				// Dates print in short date form, so the time of day is dropped.
				Write(((DateTime)o).ToShortDateString());
			}
			else if (o is ValueType || o is string)
			{
				Write(o.ToString());
			}
			else if (o is IEnumerable)
			{
				Write("...");
			}
			else
			{
				Write("{ }");
			}
		}
	}
}
