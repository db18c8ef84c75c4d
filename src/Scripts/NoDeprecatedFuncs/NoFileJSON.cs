/*
 * Converts between JSON text and plain .NET objects. Decoding yields Hashtable for objects,
 * ArrayList for arrays, double for every number, string, bool or null. Encoding takes any
 * IDictionary, IList, string, bool, numeric type or, for anything else, its ToString. ParseValue
 * is a recursive descent over one shared index: it dispatches on the first non-space character to
 * the object, array, string, literal and number readers, and each advances the index past what it
 * read. Malformed text throws inside the parser, and JSONDecode turns that into null. Encoding
 * appends everything into one StringBuilder through EncodeValue and EncodeString.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

// MiniJSON-ey: objects are Hashtable, arrays ArrayList, numbers double
public class NoFileJSON
{
	
	/// <summary>
	/// Get the object of a JSON text: Hashtable, ArrayList, double, string, bool or null.
	/// 
	/// Text that is not JSON gives null.
	/// </summary>
	public static object JSONDecode(string inText)
	{
		// The catch covers the parsers' FormatException and also indexing past the end, so empty
		// text, "[1," or an unterminated string all give null.
		try
		{
			int index = 0;
			object result = ParseValue(inText, ref index);
			SkipSpace(inText, ref index);
			// Only whitespace may follow the value: "1 2" reads 1, stops with the index at 2 and
			// gives null.
			return (index == inText.Length) ? result : null;
		}
		catch
		{
			return null;
		}
	}
	
	/// <summary>
	/// Get the JSON text of an IDictionary, IList, string, number, bool or null.
	/// </summary>
	public static string JSONEncode(object inValue)
	{
		StringBuilder builder = new StringBuilder();
		EncodeValue(inValue, builder);
		return builder.ToString();
	}
	
	/// <summary>
	/// A char matches none of the typed branches and ends in the final else, so 'a' is written as
	/// "a"; an enum is likewise written as its name in quotes.
	/// </summary>
	private static void EncodeValue(object inValue, StringBuilder inBuilder)
	{
		if (inValue == null)
		{
			inBuilder.Append("null");
		}
		else if (inValue is string)
		{
			EncodeString((string)inValue, inBuilder);
		}
		else if (inValue is bool)
		{
			inBuilder.Append((bool)inValue ? "true" : "false");
		}
		else if (inValue is IDictionary)
		{
			inBuilder.Append('{');
			bool isFirst = true;
			foreach (DictionaryEntry entry in (IDictionary)inValue)
			{
				if (!isFirst) inBuilder.Append(',');
				isFirst = false;
				// Keys go through ToString, so an integer key 1 is written as "1".
				EncodeString(entry.Key.ToString(), inBuilder);
				inBuilder.Append(':');
				EncodeValue(entry.Value, inBuilder);
			}
			inBuilder.Append('}');
		}
		else if (inValue is IList)
		{
			inBuilder.Append('[');
			IList list = (IList)inValue;
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0) inBuilder.Append(',');
				EncodeValue(list[i], inBuilder);
			}
			inBuilder.Append(']');
		}
		else if (inValue is float || inValue is double)
		{
			// Format "R" round-trips the value, and the invariant culture keeps '.' as the decimal
			// mark whatever the thread culture is.
			inBuilder.Append(((IFormattable)inValue).ToString("R", CultureInfo.InvariantCulture)); // round-trips
		}
		else if (inValue is int || inValue is long || inValue is short || inValue is byte || inValue is sbyte ||
		         inValue is uint || inValue is ulong || inValue is ushort || inValue is decimal)
		{
			inBuilder.Append(Convert.ToString(inValue, CultureInfo.InvariantCulture));
		}
		else
		{
			EncodeString(inValue.ToString(), inBuilder);
		}
	}
	
	private static void EncodeString(string inText, StringBuilder inBuilder)
	{
		inBuilder.Append('"');
		foreach (char c in inText)
		{
			switch (c)
			{
			case '"': inBuilder.Append("\\\""); break;
			case '\\': inBuilder.Append("\\\\"); break;
			case '\b': inBuilder.Append("\\b"); break;
			case '\f': inBuilder.Append("\\f"); break;
			case '\n': inBuilder.Append("\\n"); break;
			case '\r': inBuilder.Append("\\r"); break;
			case '\t': inBuilder.Append("\\t"); break;
			default:
				if (c < ' ') inBuilder.Append("\\u").Append(((int)c).ToString("x4"));
				else inBuilder.Append(c);
				break;
			}
		}
		inBuilder.Append('"');
	}
	
	// The parse functions throw on text that is not JSON; JSONDecode turns that into null
	private static object ParseValue(string inText, ref int ioIndex)
	{
		SkipSpace(inText, ref ioIndex);
		// Reading past the end here throws IndexOutOfRangeException, which JSONDecode turns into
		// null.
		char c = inText[ioIndex];
		
		if (c == '{')
		{
			Hashtable table = new Hashtable();
			ioIndex++;
			SkipSpace(inText, ref ioIndex);
			// An empty object is handled before the loop, because the loop expects a quoted key
			// first; this is why "{,}" fails at the key check.
			if (inText[ioIndex] == '}') { ioIndex++; return table; }
			while (true)
			{
				SkipSpace(inText, ref ioIndex);
				if (inText[ioIndex] != '"') throw new FormatException();
				string key = ParseString(inText, ref ioIndex);
				SkipSpace(inText, ref ioIndex);
				if (inText[ioIndex++] != ':') throw new FormatException();
				// A repeated key overwrites the earlier one: {"a":1,"a":2} gives a = 2.
				table[key] = ParseValue(inText, ref ioIndex);
				SkipSpace(inText, ref ioIndex);
				// The post-increment consumes the separator, so the next pass starts after the ','
				// or returns past the '}'.
				c = inText[ioIndex++];
				if (c == '}') return table;
				if (c != ',') throw new FormatException();
			}
		}
		if (c == '[')
		{
			ArrayList list = new ArrayList();
			ioIndex++;
			SkipSpace(inText, ref ioIndex);
			if (inText[ioIndex] == ']') { ioIndex++; return list; }
			while (true)
			{
				list.Add(ParseValue(inText, ref ioIndex));
				SkipSpace(inText, ref ioIndex);
				c = inText[ioIndex++];
				if (c == ']') return list;
				if (c != ',') throw new FormatException();
			}
		}
		if (c == '"') return ParseString(inText, ref ioIndex);
		// CompareOrdinal returns non-zero when the text ends early, so "tru" fails all three words
		// and falls through to the number reader.
		if (ParseWord(inText, ref ioIndex, "true")) return true;
		if (ParseWord(inText, ref ioIndex, "false")) return false;
		if (ParseWord(inText, ref ioIndex, "null")) return null;
		
		// Takes the longest run of number characters and leaves validation to double.Parse:
		// "-1.5e3" gives -1500, while "1-2" or a stray letter (which gives an empty run) throws.
		int start = ioIndex;
		while (ioIndex < inText.Length && "+-.eE0123456789".IndexOf(inText[ioIndex]) >= 0) ioIndex++;
		return double.Parse(inText.Substring(start, ioIndex - start), NumberStyles.Float, CultureInfo.InvariantCulture);
	}
	
	private static string ParseString(string inText, ref int ioIndex)
	{
		StringBuilder builder = new StringBuilder();
		// Callers call this only with the index on the opening quote.
		ioIndex++; // opening quote
		while (true)
		{
			char c = inText[ioIndex++];
			if (c == '"') return builder.ToString();
			if (c != '\\')
			{
				builder.Append(c);
				continue;
			}
			c = inText[ioIndex++];
			switch (c)
			{
			case 'b': builder.Append('\b'); break;
			case 'f': builder.Append('\f'); break;
			case 'n': builder.Append('\n'); break;
			case 'r': builder.Append('\r'); break;
			case 't': builder.Append('\t'); break;
			case 'u':
				builder.Append((char)int.Parse(inText.Substring(ioIndex, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
				ioIndex += 4;
				break;
			// Any other escaped character stands for itself, so \q gives q.
			default: builder.Append(c); break; // \" \\ \/
			}
		}
	}
	
	private static bool ParseWord(string inText, ref int ioIndex, string inWord)
	{
		if (string.CompareOrdinal(inText, ioIndex, inWord, 0, inWord.Length) != 0) return false;
		ioIndex += inWord.Length;
		return true;
	}
	
	/// <summary>
	/// char.IsWhiteSpace accepts any Unicode whitespace, not only the four whitespace characters
	/// JSON names.
	/// </summary>
	private static void SkipSpace(string inText, ref int ioIndex)
	{
		while (ioIndex < inText.Length && char.IsWhiteSpace(inText[ioIndex])) ioIndex++;
	}
}
