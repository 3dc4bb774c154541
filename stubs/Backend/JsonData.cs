// Stand-in for the game server: JSON text to and from plain objects, in the shapes the game's data uses
// (objects Dictionary<string, object>, arrays List<object>, integers long, other numbers double, string, bool, null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Backend
{
	public static class JsonData
	{
		/// <summary>The value the text holds; throws JsonException when the text is not one JSON value.</summary>
		public static object Parse(string text)
		{
			using (JsonDocument document = JsonDocument.Parse(text))
			{
				return ToObject(document.RootElement);
			}
		}

		/// <summary>The object the text holds, or null when it holds no JSON object.</summary>
		public static Dictionary<string, object> ParseObject(string text)
		{
			try
			{
				return Parse(text) as Dictionary<string, object>;
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string ToText(object value, bool indented = false)
		{
			MemoryStream stream = new MemoryStream();
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = indented, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			{
				Write(writer, value);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		/// <summary>A deep copy made of the plain shapes above (any integer becomes long, any other number double).</summary>
		public static object Copy(object value)
		{
			return Parse(ToText(value));
		}

		static object ToObject(JsonElement element)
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
					return element.TryGetInt64(out integer) ? (object)integer : element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		static void Write(Utf8JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
			}
			else if (value is string)
			{
				writer.WriteStringValue((string)value);
			}
			else if (value is bool)
			{
				writer.WriteBooleanValue((bool)value);
			}
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					Write(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IList)
			{
				writer.WriteStartArray();
				foreach (object item in (IList)value)
				{
					Write(writer, item);
				}
				writer.WriteEndArray();
			}
			else if (value is float || value is double || value is decimal)
			{
				writer.WriteNumberValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
			}
			else if (value is int || value is long || value is short || value is sbyte || value is byte || value is uint || value is ushort)
			{
				writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			else
			{
				writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}
	}
}
