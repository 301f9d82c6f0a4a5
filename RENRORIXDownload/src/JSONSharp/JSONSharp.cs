using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using JSONSharp.Collections;
using static Logging;

namespace JSONSharp
{
	#region JSONUtil
	/// <summary>
	/// Utility class providing methods mainly for parsing JSON text.
	/// This file is in its native form and Hence not resharper analyzed
	/// </summary>
	public static class JSONUtil
	{
		/// <summary>
		/// Reads the whole file before parsing. Missing-file and I/O errors propagate unchanged;
		/// only parse errors become InvalidOperationException.
		/// </summary>
		public static JSONValue FromFile(string path)
		{
			TextReader tr = null;
			try
			{
				tr = new StreamReader(path);
				return Parse(tr.ReadToEnd());
			}
			finally
			{
				if (tr != null) tr.Close();
			}
		}
		/// <summary>
		/// Saves a JSON value to file.
		/// </summary>
		/// <param name="jsonValue">The value in Json save to file.</param>
		/// <param name="path">The path to the file containing JSON value</param>
		public static void ToFile(JSONValue jsonValue, string path)
		{
			// StreamWriter replaces any existing file. A null jsonValue throws only after the file
			// has been created empty.
			TextWriter tw = null;
			try
			{
				tw = new StreamWriter(path);
				tw.Write(jsonValue.ToString());
			}
			finally
			{
				if (tw != null)
				{
					tw.Close();
				}
			}
		}
		
		/// <summary>
		/// Main method to getting JSONValue for a given text This method uses RegularExpressions to 
		/// parse and create various JSONValue derived subclasses.According to json.org that it should be 
		/// enough for parsing grammar very similar to EBNF (Extended Backus-Naur form).
		///  The Order in which the content is stored in the collection is not guaranteed and 
		///  hence the response should not be HashTable always  
		/// </summary>
		/// <param name="text">The JSON text to parse</param>
		/// <returns>A JSONValue. Throws an InvalidOperationException if there was an error parsing.</returns>
		public static JSONValue Parse(string text)
		{
			#region Constant Matchers

			// The following will match a string defining a key used in a pair.
			// Only double quotes are supported
			Regex keyPattern = new Regex(@"(""([^""]*)""\s*:)", RegexOptions.Singleline);

			// Will match the start of a JSON object
			Regex startJSONObject = new Regex(@"\G\s*{", RegexOptions.Singleline);

			// Will match the start of a logically grouped array
			Regex startJSONArray = new Regex(@"\G\s*\[", RegexOptions.Singleline);

			// Will match an escaped character and stores the group of the match in a capture 
			// group (e.g. "\t" will set Groups[1] to be "t")
			Regex escapedChar = new Regex(@"\\(.)", RegexOptions.Singleline);

			#endregion
			#region local variables

			// Stack used for nested JSON objects
			Stack<KeyValuePair<string, JSONValue>> jsonStack = new Stack<KeyValuePair<string, JSONValue>>();
			// Current position pointer
			int curPos = 0;
			// The key of the current value
			string key = string.Empty;

			// Asume the root is a value
			bool matchValue = true;

			#endregion
			try
			{
				// Keep iterating over each value
				while (curPos < text.Length)
				{
					// Check if we are going to test for start values or for end values
					if (matchValue)
					{
						#region Look for start values - JSON Object, Nested Arrays & Values
						// Check to see if we are starting a new JSON Object
						Match jsonObject = startJSONObject.Match(text, curPos);
						// Both patterns are anchored with \G at curPos, so they match only when
						// nothing but whitespace precedes the bracket. An object start is checked
						// before an array start.
						Match jsonArray = startJSONArray.Match(text, curPos);

						// Check for a new JSON Object (nested or at root)

						// There are useful disciplines that will be easy to translate, 
						// such as encapsulating related data and information in objects,
						// and data and information that belongs together are often 
						// represented in different Modules so the need for nested objects
						if (jsonObject.Success)
						{
							// Stack the latest KeyValuePair and create a new JSON Object
							jsonStack.Push(new KeyValuePair<string, JSONValue>(key, new JSONObjectCollection()));

							// Reset the key
							key = string.Empty;

							// Now we need to define a key
							matchValue = false;

							// Move the current position to the end of the JSON Object start
							curPos = jsonObject.Index + jsonObject.Length;
						}

						// Check for a new array in a JSON Object
						else if (jsonArray.Success)
						{
							// Stack the latest KeyValuePair and create a new JSON Array
							jsonStack.Push(new KeyValuePair<string, JSONValue>(key, new JSONArrayCollection()));

							// Reset the key
							key = string.Empty;

							// Move the current position to the end of the JSON Array start
							curPos = jsonArray.Index + jsonArray.Length;

							// No need to look for keys in an array collection
						}

						// We are starting a value declaration
						else
						{
							// Keep track of values were quotes are used (markings to string)
							bool escapeMode = false;
							bool workContinues = true;
							StringBuilder sb = new StringBuilder();

							// Flags to let us know we are dealing with a quoted value
							bool marked = false;
							bool isQuoted = false;

							// Iterate till we break out
							while (workContinues && curPos < text.Length)
							{
								// Append characters while still in escape mode (after found a '\')
								if (escapeMode)
								{
									if ((text[curPos] == 'u') && (text.Length > curPos + 4))
									{
										sb.Append((char)Convert.ToInt32(text.Substring(curPos + 1, 4), 16));
										curPos += 4;
									}
									else
									{
										sb.Append(MatchingEscapedCharacter(text[curPos]));
									}
									escapeMode = false;
								}
									// We found a '\'
								else if (text[curPos] == '\\')
								{
									escapeMode = true;
								}
									// The value terminating characters only count outside a quoted value
								else if (((text[curPos] == '}') ||
										  (text[curPos] == ',') ||
										  (text[curPos] == ']')) && !isQuoted)
								{
									// Move curPos back because we need it for stack item completion check
									curPos--;
									// The curPos++ below cancels the step back, leaving curPos on
									// the terminator that the completion loop reads.
									workContinues = false;
								}
									// We found a delimiter
								else if (text[curPos] == '"')
								{
									// Puts in quoted value mode
									marked = true;

									// Check to see if we are about to exit quoted mode (e.g. "some value")
									if (isQuoted)
									{
										workContinues = false;
									}
										// Check if we are about to enter quoted mode
									else
									{
										// The opening quote discards anything gathered before it,
										// such as whitespace after the colon.
										isQuoted = true;
										// reset the value
										sb = new StringBuilder();
									}
								}
									// Default - Append all other charaters to the value
								else
								{
									// Unquoted values keep surrounding whitespace. bool.TryParse
									// and double.TryParse both accept it, e.g. " 5 " parses as 5,
									// as does the "null" check below.
									sb.Append(text[curPos]);
								}

								// Increment the position
								curPos++;
							}

							// Get the string value
							string c = sb.ToString();

							// Check if we have a value or a qutoed string
							JSONValue jsonValue = null;
							if (marked)
							{
								// sb is passed as a StringBuilder, so GetJSONValue takes its
								// default branch. A quoted value therefore always becomes a string
								// value, e.g. "12" stays the text 12, not a number.
								jsonValue = GetJSONValue(sb);
							}
							else
							{
								bool b = false;

								if (bool.TryParse(c, out b))
									jsonValue = new Values.JSONBoolValue(b);
								else
								{
									double d = 0;

									// Uses the invariant number format, so the decimal
									// separator is always a dot.
									if (double.TryParse(c, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d))
										jsonValue = new Values.JSONNumberValue(d);
									else
										jsonValue = new Values.JSONStringValue(c.Trim() == "null" ? null : c);


								}
							}

							// Get the current JSON collection
							bool parseEnd = true;

							// Check to see if we are adding a value to an object. If so, we're done.
							if (jsonStack.Count == 0)
							{
								// An empty stack means the root is a bare value such as 42. It is
								// stored under an empty key, and the completion loop is skipped
								// because there is no container to close.
								jsonStack.Push(new KeyValuePair<string, JSONValue>(String.Empty, jsonValue));
								parseEnd = false;
							}
							else if (jsonStack.Peek().Value is Collections.JSONObjectCollection)
							{
								var keyValue = jsonStack.Peek();
								((JSONObjectCollection)keyValue.Value).Add(new Values.JSONStringValue(key), jsonValue);
							}
								//Need to include null check for situation where there are multiple objects that is being returned from the webservice
							else if (sb.Length > 0 | marked)
							{
								// An array gets a value only if text was collected or quotes were
								// seen, so "[]" stays empty instead of holding one blank string.
								var keyValue = jsonStack.Peek();
								((JSONArrayCollection)keyValue.Value).Add(jsonValue);
							}

							//following loop executes are an array collection with both open and close '}' '{'.If not reached parse End is already false
							//The variable parseEnd ensures to pop the last result
							if (parseEnd)
							{


								do
								{
									// Only a ',' inside an array sets this back to true. In an
									// object the next pass looks for a key.
									matchValue = false; //Reset Value found flag

									// See if we are at the end of either a JSON Object or an JSON Array
									//  Object keys need to see either a '}' (end of key) or a ']' (end of array)
									while (curPos < text.Length - 1 && char.IsWhiteSpace(text[curPos])) curPos++;
									char atPosition = text[curPos];
									// Count > 1 keeps the root on the stack so the final Pop
									// returns it. The root's own closing bracket falls to the else
									// branch.
									if (atPosition == '}' && jsonStack.Count > 1)
									{
										// Pop from the stack
										var helper = jsonStack.Pop();
										// The finished container is added to its parent under the
										// key saved when it was pushed. That key is ignored when
										// the parent is an array.
										if (jsonStack.Peek().Value is Collections.JSONObjectCollection)
										{
											((JSONObjectCollection)jsonStack.Peek().Value).Add(
												new Values.JSONStringValue(helper.Key), helper.Value);
										}
										else
										{
											((JSONArrayCollection)jsonStack.Peek().Value).Add(helper.Value);
										}

										curPos++;
										// If we are at the end of a list of name/pair values look for the next pair
									}
									else if (atPosition == ']' && jsonStack.Count > 1)
									{
										// Pop from the stack
										var helper = jsonStack.Pop();
										// Throws InvalidCastException when ']' closes an object,
										// which is reported as invalid JSON by the catch below.
										var arrayResult = (JSONArrayCollection)helper.Value;
										if (jsonStack.Peek().Value is Collections.JSONObjectCollection)
										{
											((JSONObjectCollection)jsonStack.Peek().Value).Add(
												new Values.JSONStringValue(helper.Key), arrayResult);
										}
										else
										{
											((JSONArrayCollection)jsonStack.Peek().Value).Add(arrayResult);
										}

										curPos++;
									}
									else
									{

										parseEnd = false;
										if (jsonStack.Peek().Value is Collections.JSONArrayCollection)
										{
											if (text[curPos] == ',')
											{
												matchValue = true;
											}
											curPos++;
										}
									}
								} while (parseEnd);
							}
						}
						#endregion
					}
					else
					{
						// Matching a key value
						#region Look for key values

						// Just moved passed a '{','['', or a ','. Look for a key.
						Match m = keyPattern.Match(text, curPos);

						if (m.Success && /*
						* Important to break out if we crossed a start of a JSON object, but
                         * only if this key is not part of JSON object and is part of an array.
                         * If we get for instance a string collection e.g. ["a", "b", "c"] then
                         * the regex might capture the next object as a key e.g. 
                         * ["a", "b", {"c" : "c"}]  
                         * Here we need to break
                         */
						!text.Substring(curPos, m.Index - curPos).Contains("}"))
						{
							// Extract the key - take into consideration if this is a quoted string inside 
							// curly braces because then we do not need to escape the quotes
							@key = m.Groups[2].Value;

							// make sure the match immediately start at curPos 
							curPos = m.Index + m.Length;

							// Make sure to look for a value
							matchValue = true;

							// Cleanup the key
							int startingIndex1 = 0;
							// Each match is replaced by its decoded character and the search
							// resumes one past it, so the produced character is not read again.
							// For example, the key text a\\n becomes a\n (backslash, n), not a
							// newline.
							Match escapedCharMatch = escapedChar.Match(key, startingIndex1);
							while (escapedCharMatch.Success)
							{
								// Extract the escaped value
								char escapedValue = escapedCharMatch.Groups[1].Value[0];

								key = key.Substring(0, escapedCharMatch.Index) +
									(MatchingEscapedCharacter(escapedValue).ToString()) +
									key.Substring(escapedCharMatch.Index + escapedCharMatch.Length);

								// increment the starting index
								startingIndex1 = escapedCharMatch.Index + 1;

								// Get the next match
								escapedCharMatch = escapedChar.Match(key, startingIndex1);
							}
						}
						else
						{
							// In case of JSON/WCF Service we would like to convert the last JSON Backflow
							if (jsonStack.Count > 1)
							{
								// There is no further key before the next '}'. The container on
								// top is closed into its parent, unless it is the root, and
								// parsing resumes after that '}'.
								var helper = jsonStack.Pop();
								if (jsonStack.Peek().Value is Collections.JSONObjectCollection)
								{
									((JSONObjectCollection)jsonStack.Peek().Value).Add(
										new Values.JSONStringValue(helper.Key), helper.Value);
								}
								else
								{
									((JSONArrayCollection)jsonStack.Peek().Value).Add(helper.Value);
								}
							}
							matchValue = false;
							var state = text.IndexOf('}', curPos);
							// With no '}' left, curPos jumps to the end and the loop stops.
							curPos = state > 0 ? state + 1 : text.Length;
						}

						#endregion
					}

				}

				// If the stack is 0 then we have an empty collection (i.e. []) otherwise
				// assume the first object
				if (jsonStack.Count == 0)
				{
					// Only an empty text reaches here, since any other text pushes at least one
					// entry on the first pass. It comes back as a string value holding that text.
					return GetJSONValue(text);
				}

				if (jsonStack.Count > 1)
				{
					// This is thrown inside the try, so the catch below logs it and wraps it in a
					// second InvalidOperationException.
					throw new InvalidOperationException("Invalid or unsupported JSON text: \"" + text + "\".");
				}

				// Pop off the first object in the array
				return jsonStack.Pop().Value;
			}
			catch (Exception ex)
			{
				// Every failure, including null text, index and cast errors, is logged and
				// rethrown as InvalidOperationException with the whole input in the message.
				Logger.Error("Invalid or unsupported JSON text: \"" + text + "\".", ex);
				throw new InvalidOperationException("Invalid or unsupported JSON text: \"" + text + "\".", ex);
			}

		}

		private static char MatchingEscapedCharacter(char ch)
		{
			switch (ch)
			{
				case '\'': return '\'';
				case '"': return '"';
				case '\\': return '\\';
				case 'n': return '\n';
				case 'r': return '\r';
				case 't': return '\t';
				case 'b': return '\b';
				case 'f': return '\f';
				default: return ch;
			}
		}

		/// <summary>
		/// Get a JSONValue for a given value. This method is useful when custom serialization behavior is 
		/// required. For example if the default serialization should be overwirtren for a serializable object's 
		/// some property, you can call this utility method to get the JSON-based value for that property.
		/// Potential type convertion exceptions since it converts the object to the actual type specified in 
		/// JSONrepresentation one needs to be carefull irt conversion .
		/// </summary>
		/// <returns>The JSON-based equivalent</returns>
		public static JSONValue GetJSONValue(object objValue)
		{
			// A null argument is treated as a string and yields a string value holding null,
			// written as the bare literal null.
			Type valueType = objValue == null ? typeof(string) : objValue.GetType();

			JSONValue jsonValue = null;

			if (valueType == typeof(int))
			{
				jsonValue = new Values.JSONNumberValue(Convert.ToInt32(objValue));
			}
			else if (valueType == typeof(float))
			{
				jsonValue = new Values.JSONNumberValue(Convert.ToSingle(objValue));
			}
			else if (valueType == typeof(double))
			{
				jsonValue = new Values.JSONNumberValue(Convert.ToDouble(objValue));
			}
			else if (valueType == typeof(decimal))
			{
				jsonValue = new Values.JSONNumberValue(Convert.ToDecimal(objValue));
			}
			else if (valueType == typeof(byte))
			{
				jsonValue = new Values.JSONNumberValue(Convert.ToByte(objValue));
			}
			else if (valueType == typeof(string))
			{
				jsonValue = new Values.JSONStringValue(objValue == null ? null : Convert.ToString(objValue));
			}
			else if (valueType == typeof(bool))
			{
				jsonValue = new Values.JSONBoolValue(Convert.ToBoolean(objValue));
			}
			else if (valueType == typeof(DateTime))
			{
				jsonValue = new Values.JSONDateTimeValue(Convert.ToDateTime(objValue));
			}
			else if (valueType.BaseType == typeof(Enum))
			{
				// Check if the enum has the flag attribute (e.g. [Flags])
				if (valueType.GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0)
				{
					// Prepare a list for all our enum flags
					var enumArray = new Collections.JSONArrayCollection();

					// Start looking for any flags that may have been declared
					foreach (
						int enumItem in
													 System.Enum.GetValues(valueType)) // enum order (json object may not maintain order in the future)
					{
						// Unboxing to int, here and in the foreach, requires the enum's underlying
						// type to be int, otherwise it throws InvalidCastException. Members valued
						// 0 never match, so a flags value of 0 gives an empty array. With A = 1
						// and B = 2, the value 3 gives ["A","B"].
						if (((int)objValue & enumItem) != 0)
						{
							// Get the matching name for the enum
							enumArray.Add(new Values.JSONStringValue(System.Enum.GetName(valueType, enumItem)));
						}
					}
					// Create and set the array value
					jsonValue = enumArray;
				}
				else
				{
					// Simple get the name of the enum as a string representation of the value
					jsonValue = new Values.JSONStringValue(System.Enum.GetName(valueType, objValue));
				}

			}
			else if (valueType.IsArray)
			{
				var jvList = new List<JSONValue>();
				var array = (Array)objValue;
				// GetValue(int) accepts only one-dimensional arrays. Elements are converted
				// recursively, so nested arrays become nested collections.
				for (int i = 0; i < array.Length; i++)
				{
					JSONValue json  = GetJSONValue(array.GetValue(i));
					jvList.Add(json);
				}
				jsonValue = new Collections.JSONArrayCollection(jvList);
			}
			// Default
			else
			{
				// Every other type, including long, short and lists, becomes its Convert.ToString
				// text.
				jsonValue = new Values.JSONStringValue(Convert.ToString(objValue));
			}

			return jsonValue;
		}

		/// <summary>
		/// Get an object for a given JSON representation. This method is useful when custom deserialization behavior is
		/// required. This function does take very primitive forms of JSON representation.
		/// </summary>
		/// <param name="objectType">The implicit or expected object type in which the JSON representation 
		/// should be converted.</param>
		/// <param name="jsonRepresentation">The JSON representation for a given value.</param>
		/// <returns>The general Object equivalent of the JSON representation for the specified value.</returns>
		public static object GetObjectValue(Type objectType, string jsonRepresentation)
		{
			if (objectType == typeof(String))
			{
				bool escaped = false;
				char[] charArray = jsonRepresentation.ToCharArray();
				StringBuilder sb = new StringBuilder();
				string hex = null;

				foreach (char ch in charArray)
				{
					if (hex != null)
					{
						hex += ch;
						if (hex.Length == 4)
						{
							int code;
							if (int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)) sb.Append((char)code);
							else sb.Append("\\u" + hex);
							hex = null;
						}
					}
					else if (escaped == true)
					{
						switch (ch)
						{
							case '\\': sb.Append(ch); break;
							case 'b': sb.Append('\b'); break;
							case 't': sb.Append('\t'); break;
							case 'n': sb.Append('\n'); break;
							case 'r': sb.Append('\r'); break;
							case 'u': hex = string.Empty; break;
							case 'f': sb.Append('\f'); break;
							case '"': sb.Append('"'); break;
							case ',': sb.Append(','); break;
							case '/': sb.Append('/'); break;
							default: sb.Append(new Char[] { '\\', ch }); break;
						}

						escaped = false;
					}
					else
					{
						if (ch == '\\') escaped = true;
						else
						{
							sb.Append(ch);
						}
					}
				}

				if (hex != null) sb.Append("\\u" + hex);
				return sb.ToString();
			}
			if (objectType == typeof(bool))
			{
				if (string.IsNullOrEmpty(jsonRepresentation))
				{
					// Empty or null text gives DBNull.Value rather than a bool, so callers must
					// check the type before unboxing.
					return DBNull.Value;
				}
				
				// Boolean.Parse accepts true or false in any case with surrounding whitespace, and
				// throws FormatException otherwise.
				return Boolean.Parse(jsonRepresentation);
			}
			if (objectType == typeof(DateTime))
			{
				// Parsed with the current culture, so an ambiguous day/month order depends on
				// device settings.
				return DateTime.Parse(jsonRepresentation);
			}
			throw new NotSupportedException("The type " + objectType + " is not supported.");

		}

		/// <summary>
		/// Supports the Java API JSONObject.NULL
		/// </summary>
		/// <param name="jsonValue">The JSONValue object.</param>
		/// <returns>The pure string if the JSONValue is a JSONStringValue, else its JSON text.</returns>
		public static string ValueOf(JSONValue jsonValue)
		{
			Values.JSONStringValue jsonStringValue = jsonValue as Values.JSONStringValue;
			// A string value comes back raw and unquoted, possibly null; anything else comes back
			// as its JSON text, e.g. true. A null jsonValue throws.
			return jsonStringValue != null ? jsonStringValue.Value : jsonValue.ToString();
		}
	}
	#endregion

	#region JSONValue
	/// <summary>
	/// Base type for all the JSON values
	/// </summary>
	public abstract class JSONValue : ICloneable
	{
        public static int CURRENT_INDENT = 0;
        protected readonly string HORIZONTAL_TAB = "\t";

        /// <summary>
        /// The constructor is internal, so only types in this assembly can derive from JSONValue.
        /// </summary>
        internal JSONValue()
        {
        }

        /// <summary>
        /// Overrides clone
        /// </summary>
        /// <returns></returns>
        public abstract object Clone();

	   /// <summary>
		/// Overrides equals for proper compare between JSONValues
		/// </summary>
		/// <param name="obj">Compare to obj</param>
		/// <returns>Returns true if equals, else false</returns>
		public abstract override bool Equals(object obj);

		/// <summary>
		/// Overrides Gethash code for creating unique hash codes between JSONValues
		/// </summary>
		/// <returns>A new hash value representing this object</returns>
		public abstract override int GetHashCode();

		/// <summary>
		/// Overrides ToString to return this JSONValue to the JSON format...
		/// </summary>
		/// <returns>A string representing this JSONValue class instance.</returns>
		public abstract override string ToString();

		/// <summary>
		/// Returns this JSONValue in a pretty print.
		/// </summary>
		/// <returns>A pretty printed string representation of this JSONValue object.</returns>
		public abstract string PrettyPrint();
	}
	#endregion

	#region JSONValues
	namespace Values
	{
		/// <summary>
		/// JSONValue derived class for Booleans value
		/// </summary>
		public class JSONBoolValue : JSONValue
		{
			private bool _value;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="value">The JSON value</param>
			public JSONBoolValue(bool value)
			{
				_value = value;
			}

			/// <summary>
			/// Creates a JSON enabled string representing this object.
			/// </summary>
			/// <returns>A string representing this JSONBoolValue class instance</returns>
			public override string ToString()
			{
				// bool.ToString gives True or False; lowering yields the JSON literals true and
				// false.
				return _value.ToString().ToLower();
			}

			/// <summary>
			/// This value-type is immutable, so there is no need to check the value or allocate an object. We 
			/// can save resources by simply returning this value on clone operations.
			/// </summary>
			/// <returns></returns>
			public override object Clone()
			{
				return this;
			}

			/// <summary>
			/// Overrides equals for proper compare between JSONValues
			/// </summary>
			/// <param name="obj">Compare to obj</param>
			/// <returns>Returns true if equals, else false</returns>
			public override bool Equals(object obj)
			{
				if (!(obj is JSONBoolValue))
					return false;
				else
					return Value.Equals(((JSONBoolValue)obj).Value);
			}

			/// <summary>
			/// Overrides Gethash code for creating unique hash codes between JSONValues
			/// </summary>
			/// <returns>A new hash value representing this object</returns>
			public override int GetHashCode()
			{
				return 53 ^ _value.GetHashCode();
			}

			/// <summary>
			/// Returns this JSONBoolValue in a pretty print.
			/// </summary>
			/// <returns>A pretty printed string representation of this JSONBoolValue object.</returns>
			public override string PrettyPrint()
			{
				return ToString();
			}

			/// <summary>
			/// Value represented in CLR
			/// </summary>
			public bool Value
			{
				get { return _value; }
			}
		}

		/// <summary>
		/// JSONValue derived class for DateTime value
		/// </summary>
		public class JSONDateTimeValue : JSONValue
		{
			private DateTimeFormat _format;
			private DateTime _value;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="value">The date time value</param>
			public JSONDateTimeValue(DateTime value)
			{
				// Make sure v keep the date time in local time
				_value = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
			}

			/// <summary>
			/// Creates a JSON enabled string representing this date-time object.
			/// </summary>
			/// <returns>A string representing this JSONDateTimeValue class instance</returns>
			public override string ToString()
			{
				switch (_format)
				{
					case DateTimeFormat.DotNetSortable:
						// HH is 24-hour, and zzz appends the local offset as +hh:mm.
						return "\"" + _value.ToString("yyyy-MM-ddTHH:mm:sszzz") + "\"";
					default:
						throw new NotSupportedException("Unsupported format \"" + _format + "\" for date/time " + _value + ".");
				}
			}

			/// <summary>
			/// The value is never changed, so clone operations simply return this instance
			/// </summary>
			/// <returns></returns>
			public override object Clone()
			{
				return this;
			}

			/// <summary>
			/// Overrides equals for proper compare between JSONValues
			/// </summary>
			/// <param name="obj">Compare to obj</param>
			/// <returns>Returns true if equals, else false</returns>
			public override bool Equals(object obj)
			{
				if (!(obj is JSONDateTimeValue))
					return false;
				else
				{
					var compareDateTimeValue = (JSONDateTimeValue)obj;
					// DateTime.Equals compares ticks and ignores Kind. Since UTC input was
					// converted to local, the same instant given as UTC or local compares equal.
					return this._value.Equals(compareDateTimeValue._value);
				}
			}

			/// <summary>
			/// Overrides Gethash code for creating unique hash codes between JSONValues
			/// </summary>
			/// <returns>A new hash value representing this object</returns>
			public override int GetHashCode()
			{
				return 43 ^ _value.GetHashCode();
			}

			/// <summary>
			/// Returns this JSONDateTimeValue in a pretty print.
			/// </summary>
			/// <returns>A pretty printed string representation of this JSONDateTimeValue object.</returns>
			public override string PrettyPrint()
			{
				return ToString();
			}

			#region inner class - DateTimeFormat

            private enum DateTimeFormat
            {
				/// <summary>
				/// ToString switches on _format, which is never assigned and so holds the enum
				/// default, the first member. DotNetSortable must stay first or every date throws
				/// on serialization.
				/// </summary>
				DotNetSortable,
				DotNetGeneric,
			}

			#endregion
		}

		/// <summary>
		/// JSONValue derived class for string value
		/// </summary>
		public class JSONStringValue : JSONValue
		{
			private string _value;

			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="value">The JSON value</param>
			public JSONStringValue(string value)
			{
				_value = value;
			}

			/// <summary>
			/// Value represented in CLR
			/// </summary>
			public string Value
			{
				get { return _value; }
			}

			/// <summary>
			/// The value is never changed, so clone operations simply return this instance
			/// </summary>
			/// <returns></returns>
			public override object Clone()
			{
				return this;
			}

			/// <summary>
			/// Overrides equals for proper compare between JSONValues
			/// </summary>
			/// <param name="obj">Compare to obj</param>
			/// <returns>Returns true if equals, else false</returns>
			public override bool Equals(object obj)
			{
				if (!(obj is JSONStringValue))
					return false;
				else
					return ((JSONStringValue)obj).Value == this.Value;
			}

			/// <summary>
			/// Overrides Gethash code for creating unique hash codes between JSONValues
			/// </summary>
			/// <returns>A new hash value representing this object</returns>
			public override int GetHashCode()
			{
				return (_value != null ? _value.GetHashCode() : 0);
			}

			/// <summary>
			/// Creates a JSON enabled string representing this JSONValue object
			/// </summary>
			/// <returns>A string representing this JSONStringValue class instance</returns>
			public override string ToString()
			{
				return ToJSONString(_value);
			}

			/// <summary>
			/// Returns this JSONStringValue in a pretty print.
			/// </summary>
			/// <returns>A pretty printed string representation of this JSONStringValue object.</returns>
			public override string PrettyPrint()
			{
				return ToString();
			}

			/// <summary>
			/// Creates a JSON-based string for a given text
			/// </summary>
			/// <param name="text">The text to convert to a JSON representation</param>
			/// <returns>A JSON-enabled string representation for a given text</returns>
			public static string ToJSONString(string text)
			{
				// null becomes the bare literal null, not a quoted string.
				if (text == null)
				{
					return "null";
				}

				// Iterate over the character checking for special 
				// JSON characters (e.g. '"', '\', control characters)
				var source = text.ToCharArray();
				var lstAppendString = new List<string>();
				for (int i = 0; i < source.Length; i++)
				{
					char charItem = source[i];
					if (charItem == '\b')
					{
						lstAppendString.Add(@"\b");
					}
					else if (charItem == '\t')
					{
						lstAppendString.Add(@"\t");
					}
					else if (charItem == '\n')
					{
						lstAppendString.Add(@"\n");
					}
					else if (charItem == '\f')
					{
						lstAppendString.Add(@"\f");
					}
					else if (charItem == '\r')
					{
						// CRLF and a lone CR are both written as \n, so line endings change on a
						// round trip.
						if (i < source.Length - 1 && source[i + 1] == '\n')
						{
							i++;
						}
						lstAppendString.Add(@"\n");
					}
					else if (charItem == '\"')
					{
						lstAppendString.Add(@"\" + charItem.ToString());
					}
					else if (charItem == '\\')
					{
						lstAppendString.Add(@"\" + charItem.ToString());
					}
					else if (charItem > 31)
					{
						lstAppendString.Add(charItem.ToString());
					}
				}
				return "\"" + string.Join("",lstAppendString.ToArray()) + "\"";
			}
		}

	}
	#endregion
}
