/*
 * Builds, reads and writes a tree of JSON values in which each Item holds one number, string,
 * keyed object or array, and the outer JSON class owns the root Item. Parse reads a stream
 * character by character through ParseItemValue, which peeks at the next character to pick
 * ParseArray, ParseDictionary, ParseString or ParseValue and recurses into nested values. Write
 * walks the same tree back out with indentation. Find and Create address nested objects by
 * separator-delimited paths, and Create adds any missing levels. Booleans and null are stored as
 * the numbers 1 and 0.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace ScriptLib
{
    public class JSON
    {
        /// <summary>
        /// Starts as an empty Item, so Write and GetRoot work before any Parse; an empty Item
        /// writes as the number 0.
        /// </summary>
        private Item _root = new Item();

        public JSON()
        {
        }

        public Item root
        {
            get { return _root; }
            private set { _root = value; }
        }

        public Item GetRoot()
        {
            return _root;
        }

        /// <summary>
        /// Replaces the root before reading, so nothing from an earlier parse survives; on any
        /// exception the root becomes null and the exception propagates. Only the first value is
        /// read, and any characters after it stay in the reader.
        /// </summary>
        public void Parse(StreamReader sr)
        {
            try
            {
                root = new Item();
                root.ParseItemValue(sr);
            }
            catch (System.Exception e)
            {
                root = null;
                throw e;
            }
        }

        public void Write(TextWriter sw)
        {
            // The root is null only after a failed Parse, in which case nothing is written.
            if (root != null)
            {
                root.Write(sw, 0);
            }
        }

        //============================================================================================================
        //
        //============================================================================================================

        public class Item
        {
            /// <summary>
            /// The kind of an Item is decided by which field is set: text non-null means string,
            /// subitems means object, arrayitems means array, and otherwise the number in value
            /// applies; the Make and Set methods clear the other fields so that only one kind is
            /// active.
            /// </summary>
            private double value;
            private string text;
            private Dictionary<string, Item> subitems;
            private List<Item> arrayitems;

            public Item()
            {
            }

            /// <summary>
            /// Splits the path at the first separator, looks up the head in this object and
            /// recurses into the rest, so "a.b.c" becomes Get("a") followed by Find("b.c") on that
            /// item. Returns null if this item is not an object or if any level is missing.
            /// </summary>
            public Item Find(string path, char separator = '.')
            {
                if (subitems != null)
                {
                    int x = path.IndexOf(separator);
                    var mid_path = (x < 0) ? path : path.Substring(0, x);

                    if (x < 0)
                    {
                        return Get(mid_path);
                    }
                    else
                    {
                        Item sub = Get(mid_path);

                        if (sub != null)
                        {
                            return sub.Find(path.Substring(x + 1), separator);
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Splits the path the same way as Find, but creates an empty Item for any missing key
            /// and converts each level into an object first, discarding any number, string or array
            /// it held. On an empty root, Create("a.b") produces {"a":{"b":0}} and returns the b
            /// item.
            /// </summary>
            public Item Create(string path, char separator = '.')
            {
                if (subitems == null)
                {
                    MakeIntoObject();
                }

                int x = path.IndexOf(separator);
                var mid_path = (x < 0) ? path : path.Substring(0, x);

                if (x < 0)
                {
                    Item sub = Get(mid_path);

                    if (sub == null)
                    {
                        MakeIntoObject();

                        sub = new Item();
                        Set(mid_path, sub);
                    }

                    return sub;
                }
                else
                {
                    Item sub = Get(mid_path);

                    if (sub == null)
                    {
                        MakeIntoObject();

                        sub = new Item();
                        Set(mid_path, sub);
                    }

                    return sub.Create(path.Substring(x + 1), separator);
                }
            }

            public bool GetBool()
            {
                // Any non-zero number is true; strings, objects and arrays keep value at 0, so
                // they read as false.
                return (value == 0) == false;
            }

            public double GetValue()
            {
                // Returns 0 for strings, objects and arrays, because setting any of those resets
                // value.
                return (value);
            }

            public bool IsString()
            {
                return (text != null);
            }

            public string GetString()
            {
                return (text);
            }

            public bool IsObject()
            {
                return (subitems != null);
            }

            public bool IsArray()
            {
                return (arrayitems != null);
            }

            public int GetArrayLength()
            {
                // A non-array item reports a length of 0 instead of failing.
                return (arrayitems != null) ? arrayitems.Count : 0;
            }

            public void Add(Item item)
            {
                // A non-array item is first turned into an empty array, which discards whatever it
                // held.
                if (arrayitems == null)
                {
                    MakeIntoArray();
                }

                arrayitems.Add(item);
            }

            public void Set(int index, Item item)
            {
                if (arrayitems == null)
                {
                    MakeIntoArray();
                }

                // Only an existing slot from 0 to Count-1 is replaced; any other index is silently
                // ignored, so Add is the only way to append.
                if ((arrayitems != null) && (index >= 0) && (index < arrayitems.Count))
                {
                    arrayitems[index] = item;
                }
            }

            public void Set(string name, Item item)
            {
                if (subitems == null)
                {
                    MakeIntoObject();
                }

                // An existing name is overwritten rather than rejected, unlike the Dictionary.Add
                // used during parsing.
                if (subitems.ContainsKey(name) == true)
                {
                    subitems[name] = item;
                }
                else
                {
                    subitems.Add(name, item);
                }
            }

            public Item Get(int index)
            {
                // Returns null for a non-array item or an index out of range; the string overload
                // does the same for a non-object item or a missing key.
                if ((arrayitems != null) && (index >= 0) && (index < arrayitems.Count))
                {
                    return (arrayitems[index]);
                }
                else
                {
                    return (null);
                }
            }

            public Item Get(string name)
            {
                if (subitems != null)
                {
                    Item item = null;

                    if (subitems.TryGetValue(name, out item))
                    {
                        return (item);
                    }
                }

                return (null);
            }

            public void MakeIntoArray(int count = 0)
            {
                // Does nothing if the item is already an array, so its elements are kept; count
                // only sets the initial capacity, not the length.
                if (IsArray() == false)
                {
                    value = 0;
                    subitems = null;
                    text = null;

                    arrayitems = new List<Item>(count);
                }
            }

            public void MakeIntoObject()
            {
                // Like MakeIntoArray, this keeps an existing object's keys and clears only the
                // other kinds.
                if (IsObject() == false)
                {
                    value = 0;
                    arrayitems = null;

                    subitems = new Dictionary<string, Item>();
                    text = null;
                }
            }

            public void SetString(string new_text)
            {
                // SetString and SetValue each clear every other field, so the item becomes exactly
                // that one kind.
                value = 0;

                text = new_text;

                subitems = null;
                arrayitems = null;
            }

            public void SetValue(double new_value)
            {
                value = new_value;

                text = null;

                subitems = null;
                arrayitems = null;
            }

            private string ParseString(StreamReader sr)
            {
                var result = string.Empty;
                // The reader must be at the opening quote; the method consumes everything through
                // the closing quote, and a stream that ends anywhere inside the string, including
                // just after a backslash, throws Missing end quote.
                var value = sr.Read();

                if (value != '"')
                {
                    throw new FormatException("Missing start quote");
                }

                for (; ; )
                {
                    value = sr.Read();

                    if (value == -1)
                    {
                        throw new FormatException("Missing end quote");
                    }
                    else if (value == '"')
                    {
                        break;
                    }
                    else if (value == '\\')
                    {
                        value = sr.Read();

                        if (value == -1)
                        {
                            throw new FormatException("Missing end quote");
                        }
                        else if (char.IsDigit((char)value) == true)
                        {
                            // A backslash followed by a digit starts a base-8 run that keeps
                            // taking digits while they follow: for "\101" the value goes 1, then
                            // 1*8+0=8, then 8*8+1=65, which is 'A'.
                            var chr = value - '0';

                            for (; ; )
                            {
                                value = sr.Peek();

                                if (char.IsDigit((char)value) == true)
                                {
                                    chr *= 8;
                                    chr += value - '0';

                                    sr.Read();
                                }
                                else
                                {
                                    break;
                                }
                            }

                            result += (char)chr;
                        }
                        else if (value == 'u')
                        {
                            var chr = 0;

                            for (int i = 0; i < 4; i++)
                            {
                                value = sr.Read();

                                if (char.IsDigit((char)value) == true)
                                {
                                    chr *= 16;
                                    chr += value - '0';
                                }
                                else if (value >= 'A' && value <= 'F')
                                {
                                    chr *= 16;
                                    chr += (value - 'A') + 10;
                                }
                                else if (value >= 'a' && value <= 'f')
                                {
                                    chr *= 16;
                                    chr += (value - 'a') + 10;
                                }
                                else
                                {
                                    throw new FormatException("Invalid escape code");
                                }
                            }

                            result += (char)chr;
                        }
                        else
                        {
                            // Any escape not listed here, such as a quote, a backslash or a slash,
                            // yields the character itself.
                            switch (value)
                            {
                                case 'b': result += '\b'; break;
                                case 't': result += '\t'; break;
                                case 'n': result += '\n'; break;
                                case 'v': result += '\v'; break;
                                case 'f': result += '\f'; break;
                                case 'r': result += '\r'; break;
                                default: result += (char)value; break;
                            }
                        }
                    }
                    else
                    {
                        result += (char)value;
                    }
                }

                return (result);
            }

            /// <summary>
            /// Gathers characters up to a comma, closing bracket, whitespace or the end of the
            /// stream. double.Parse uses the invariant culture, as JSON numbers do.
            /// </summary>
            private double ParseValue(StreamReader sr)
            {
                // ParseItemValue only calls this on a digit, '+' or '-', so s is never empty;
                // characters are not checked while they are gathered, so malformed text such as
                // "1-2" fails only in double.Parse.
                string s = string.Empty;

                for (; ; )
                {
                    int value = sr.Peek();

                    if (value == -1) break;

                    if (value == ',') break;
                    if (value == ']' || value == '}') break;
                    if (char.IsWhiteSpace((char)value) == true) break;

                    s += (char)value;

                    sr.Read();
                }

                return (double.Parse(s, CultureInfo.InvariantCulture));
            }

            private void ParseArray(StreamReader sr)
            {
                // Called after '[' has been consumed and arrayitems exists. item is non-null while
                // a value has been read since the last comma.
                Item item = null;

                for (; ; )
                {
                    int value = sr.Peek();

                    if (value == -1)
                    {
                        throw new FormatException("Missing ']'");
                    }
                    else if (value == ']')
                    {
                        sr.Read(); break;
                    }
                    else if (value == ',')
                    {
                        // A comma with no value before it, as in "[,1]" or "[1,,2]", throws; a
                        // trailing comma, as in "[1,]", is accepted because ']' is checked first.
                        if (item == null)
                        {
                            throw new FormatException("Missing value");
                        }
                        else
                        {
                            item = null;
                            sr.Read();
                        }
                    }
                    else if (char.IsWhiteSpace((char)value) == true)
                    {
                        sr.Read();
                    }
                    else
                    {
                        // A second value without a comma between, as in "[1 2]", throws Missing
                        // ','.
                        if (item != null)
                        {
                            throw new FormatException("Missing ','");
                        }
                        else
                        {
                            item = new Item();
                            item.ParseItemValue(sr);
                            arrayitems.Add(item);
                        }
                    }
                }
            }

            private void ParseDictionary(StreamReader sr)
            {
                // Uses the same comma rules as ParseArray. Each key must begin with a quote and
                // may be followed by whitespace before its ':'.
                Item item = null;

                for (; ; )
                {
                    int value = sr.Peek();

                    if (value == -1)
                    {
                        throw new FormatException("Missing '}'");
                    }
                    else if (value == '}')
                    {
                        sr.Read(); break;
                    }
                    else if (value == ',')
                    {
                        if (item == null)
                        {
                            throw new FormatException("Missing value");
                        }
                        else
                        {
                            item = null;
                            sr.Read();
                        }
                    }
                    else if (char.IsWhiteSpace((char)value) == true)
                    {
                        sr.Read();
                    }
                    else if (value == '"')
                    {
                        if (item != null)
                        {
                            throw new FormatException("Missing ','");
                        }
                        else
                        {
                            string name = ParseString(sr);

                            for (; ; )
                            {
                                value = sr.Peek();

                                if (value == -1)
                                {
                                    throw new FormatException("Missing ':'");
                                }
                                else if (value == ':')
                                {
                                    sr.Read(); break;
                                }
                                else if (char.IsWhiteSpace((char)value) == true)
                                {
                                    sr.Read();
                                }
                                else
                                {
                                    throw new FormatException("Invalid character '" + (char)value + "' (0x" + value.ToString("X") + ")");
                                }
                            }

                            item = new Item();
                            item.ParseItemValue(sr);

                            // A repeated key makes Dictionary.Add throw ArgumentException.
                            subitems.Add(name, item);
                        }
                    }
                    else
                    {
                        throw new FormatException("Invalid character '" + (char)value + "' (0x" + value.ToString("X") + ")");
                    }
                }
            }

            public void ParseItemValue(StreamReader sr)
            {
                // Skips leading whitespace, then chooses a branch from the first character without
                // consuming it, so each branch's reader sees the full token. A number starting
                // with '.' falls through to the final branch and throws.
                for (; ; )
                {
                    int value = sr.Peek();

                    if (value == -1)
                    {
                        throw new FormatException("Missing value");
                    }
                    else if (value == '[')
                    {
                        // The item is converted before parsing because ParseArray and
                        // ParseDictionary add directly into arrayitems and subitems.
                        MakeIntoArray();
                        sr.Read();
                        ParseArray(sr);
                        break;
                    }
                    else if (value == '{')
                    {
                        MakeIntoObject();
                        sr.Read();
                        ParseDictionary(sr);
                        break;
                    }
                    else if (value == '"')
                    {
                        SetString(ParseString(sr));
                        break;
                    }
                    else if (char.IsDigit((char)value) == true || value == '+' || value == '-')
                    {
                        SetValue(ParseValue(sr));
                        break;
                    }
                    else if (char.IsWhiteSpace((char)value) == true)
                    {
                        sr.Read();
                    }
                    else if (value == 't')
                    {
                        // Each literal is checked letter by letter; a wrong letter or the end of
                        // the stream (-1) throws.
                        for (int i = 0; i < 4; i++)
                        {
                            value = sr.Read();

                            if (value != "true"[i])
                            {
                                throw new FormatException("Invalid character '" + (char)value + "' (0x" + value.ToString("X") + ")");
                            }
                        }

                        SetValue(1);
                        break;
                    }
                    else if (value == 'f')
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            value = sr.Read();

                            if (value != "false"[i])
                            {
                                throw new FormatException("Invalid character '" + (char)value + "' (0x" + value.ToString("X") + ")");
                            }
                        }

                        SetValue(0);
                        break;
                    }
                    else if (value == 'n')
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            value = sr.Read();

                            if (value != "null"[i])
                            {
                                throw new FormatException("Invalid character '" + (char)value + "' (0x" + value.ToString("X") + ")");
                            }
                        }

                        // null is stored as the number 0, the same as false, so the two cannot be
                        // told apart after parsing.
                        SetValue(0);
                        break;
                    }
                    else
                    {
                        throw new FormatException("Invalid character '" + (char)value + "' (0x" + value.ToString("X") + ")");
                    }
                }
            }

            // This function escapes all the invalid characters in our text so that they're proper JSON conform
            public static string EscapeString(string t)
            {
                var s = string.Empty;

                for (var i = 0; i < t.Length; i++)
                {
                    if (t[i] >= 127 || t[i] < 32 || t[i] == '\\' || t[i] == '"' || t[i] == '\'')
                    {
                        s += @"\u" + ((int)t[i]).ToString("x4");
                    }
                    else
                    {
                        s += t[i];
                    }
                }

                return (s);
            }

            //                 \b  Backspace (ascii code 08)
            //                 \f  Form feed (ascii code 0C)
            //                 \n  New line
            //                 \r  Carriage return
            //                 \t  Tab
            //                 \v  Vertical tab
            //                 \'  Apostrophe or single quote
            //                 \"  Double quote
            //                 \\  Backslash caracter
            //                 \0  Null character

            public void Write(TextWriter sw, int spaces = 0)
            {
                // spaces is the indent for this level's members: it is raised on entry, and the
                // closing bracket uses one less. A root object is called with 0 and indents its
                // keys by 1; an object value is then passed 2, so its keys get 3 spaces and its
                // '}' gets 2.
                spaces += 1;

                if (IsString() == true)
                {
                    sw.Write("\"" + EscapeString(text) + "\"");
                }
                else if (IsArray() == true)
                {
                    sw.Write("[\n");

                    bool comma = false;

                    foreach (var arrayitem in arrayitems)
                    {
                        if (comma == true)
                        {
                            sw.Write(",\n");
                        }
                        else
                        {
                            comma = true;
                        }

                        sw.Write(new string(' ', spaces));
                        arrayitem.Write(sw, spaces);
                    }

                    sw.Write("\n");
                    sw.Write(new string(' ', spaces - 1));

                    sw.Write("]");
                }
                else if (IsObject() == true)
                {
                    sw.Write("{\n");

                    bool comma = false;

                    foreach (var subitem in subitems)
                    {
                        if (comma == true)
                        {
                            sw.Write(",\n");
                        }
                        else
                        {
                            comma = true;
                        }

                        sw.Write(new string(' ', spaces));
                        sw.Write("\"" + EscapeString(subitem.Key) + "\":");
                        // An object's values are passed spaces+1 but an array's elements only
                        // spaces, so each object level indents by two and each array level by one;
                        // a value starts on the same line as its key.
                        subitem.Value.Write(sw, spaces + 1);
                    }

                    sw.Write("\n");
                    sw.Write(new string(' ', spaces - 1));

                    sw.Write("}");
                }
                else
                {
                    // The invariant culture writes a decimal point whatever the locale.
                    sw.Write(value.ToString(CultureInfo.InvariantCulture));
                }
            }
        }
    }
}
