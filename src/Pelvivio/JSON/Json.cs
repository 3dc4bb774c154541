using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Pelvivio.JSON
{
	/// <summary>
	/// JSON text to and from plain objects: objects are Dictionary&lt;string, object&gt;, arrays
	/// List&lt;object&gt;, integers long, other numbers double, then string, bool and null.
	/// </summary>
	public static class Json
	{
		/// <summary>
		/// Returns null when the text is not exactly one complete JSON value (so a bare date such
		/// as 2014-12-17T10:19:46 is not a value, and callers keep it as text).
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}

			try
			{
				using (JsonDocument document = JsonDocument.Parse(json))
				{
					return ToObject(document.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
			catch (FormatException)
			{
				// A number beyond the range of double.
				return null;
			}
		}

		private static object ToObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					foreach (JsonProperty property in element.EnumerateObject())
					{
						dictionary[property.Name] = ToObject(property.Value);
					}
					return dictionary;

				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in element.EnumerateArray())
					{
						list.Add(ToObject(item));
					}
					return list;

				case JsonValueKind.String:
					return element.GetString();

				case JsonValueKind.Number:
					long integer;
					if (element.TryGetInt64(out integer))
					{
						return integer;
					}
					return element.GetDouble();

				case JsonValueKind.True:
					return true;

				case JsonValueKind.False:
					return false;

				default:
					return null;
			}
		}

		/// <summary>
		/// Dictionaries (keys as text) become objects, other lists arrays; int, long, float and double
		/// are written in the invariant culture; values of any other type are written as their
		/// ToString text.
		/// </summary>
		public static string Serialize(object obj)
		{
			StringBuilder builder = new StringBuilder();
			SerializeValue(obj, builder);
			return builder.ToString();
		}

		private static void SerializeValue(object value, StringBuilder builder)
		{
			if (value == null)
			{
				builder.Append("null");
			}
			else if (value is string)
			{
				SerializeString((string)value, builder);
			}
			else if (value is bool)
			{
				builder.Append((bool)value ? "true" : "false");
			}
			else if (value is IDictionary)
			{
				SerializeObject((IDictionary)value, builder);
			}
			else if (value is IList)
			{
				SerializeArray((IList)value, builder);
			}
			else if (value is float)
			{
				builder.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is double)
			{
				builder.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is int || value is long)
			{
				builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			else
			{
				SerializeString(Convert.ToString(value, CultureInfo.InvariantCulture), builder);
			}
		}

		private static void SerializeObject(IDictionary dictionary, StringBuilder builder)
		{
			bool first = true;
			builder.Append('{');
			foreach (DictionaryEntry entry in dictionary)
			{
				if (!first)
				{
					builder.Append(',');
				}
				SerializeString(entry.Key.ToString(), builder);
				builder.Append(':');
				SerializeValue(entry.Value, builder);
				first = false;
			}
			builder.Append('}');
		}

		private static void SerializeArray(IList list, StringBuilder builder)
		{
			bool first = true;
			builder.Append('[');
			foreach (object item in list)
			{
				if (!first)
				{
					builder.Append(',');
				}
				SerializeValue(item, builder);
				first = false;
			}
			builder.Append(']');
		}

		private static void SerializeString(string text, StringBuilder builder)
		{
			builder.Append('"');
			foreach (char c in text)
			{
				switch (c)
				{
					case '"': builder.Append("\\\""); break;
					case '\\': builder.Append("\\\\"); break;
					case '\b': builder.Append("\\b"); break;
					case '\f': builder.Append("\\f"); break;
					case '\n': builder.Append("\\n"); break;
					case '\r': builder.Append("\\r"); break;
					case '\t': builder.Append("\\t"); break;
					default:
						if (c < ' ')
						{
							builder.Append("\\u");
							builder.Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						}
						else
						{
							builder.Append(c);
						}
						break;
				}
			}
			builder.Append('"');
		}
	}
}
