/*
 * Small JSON reader: objects become Dictionary<string, object>, arrays List<object>, numbers long or
 * double, plus string, bool and null. Text that is not valid JSON gives null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Five.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            Parser parser = new Parser(json);
            try
            {
                object value = parser.ReadValue();
                parser.SkipWhite();
                return parser.AtEnd ? value : null;
            }
            catch (FormatException)
            {
                return null;
            }
        }

        private sealed class Parser
        {
            private readonly string text;
            private int pos;

            public Parser(string text)
            {
                this.text = text;
            }

            public bool AtEnd
            {
                get { return pos >= text.Length; }
            }

            public void SkipWhite()
            {
                while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                {
                    pos++;
                }
            }

            public object ReadValue()
            {
                SkipWhite();
                if (AtEnd)
                {
                    throw new FormatException();
                }
                char c = text[pos];
                switch (c)
                {
                    case '{': return ReadObject();
                    case '[': return ReadArray();
                    case '"': return ReadString();
                    case 't': Expect("true"); return true;
                    case 'f': Expect("false"); return false;
                    case 'n': Expect("null"); return null;
                }
                if (c == '-' || char.IsDigit(c))
                {
                    return ReadNumber();
                }
                throw new FormatException();
            }

            private Dictionary<string, object> ReadObject()
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                pos++;
                SkipWhite();
                if (Peek() == '}')
                {
                    pos++;
                    return result;
                }
                while (true)
                {
                    SkipWhite();
                    if (Peek() != '"')
                    {
                        throw new FormatException();
                    }
                    string key = ReadString();
                    SkipWhite();
                    if (Next() != ':')
                    {
                        throw new FormatException();
                    }
                    result[key] = ReadValue();
                    SkipWhite();
                    char c = Next();
                    if (c == '}')
                    {
                        return result;
                    }
                    if (c != ',')
                    {
                        throw new FormatException();
                    }
                }
            }

            private List<object> ReadArray()
            {
                List<object> result = new List<object>();
                pos++;
                SkipWhite();
                if (Peek() == ']')
                {
                    pos++;
                    return result;
                }
                while (true)
                {
                    result.Add(ReadValue());
                    SkipWhite();
                    char c = Next();
                    if (c == ']')
                    {
                        return result;
                    }
                    if (c != ',')
                    {
                        throw new FormatException();
                    }
                }
            }

            private string ReadString()
            {
                StringBuilder sb = new StringBuilder();
                pos++;
                while (true)
                {
                    char c = Next();
                    if (c == '"')
                    {
                        return sb.ToString();
                    }
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    c = Next();
                    switch (c)
                    {
                        case '"': case '\\': case '/': sb.Append(c); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            if (pos + 4 > text.Length)
                            {
                                throw new FormatException();
                            }
                            sb.Append((char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                            pos += 4;
                            break;
                        default: throw new FormatException();
                    }
                }
            }

            private object ReadNumber()
            {
                int start = pos;
                while (pos < text.Length && "+-0123456789.eE".IndexOf(text[pos]) >= 0)
                {
                    pos++;
                }
                string number = text.Substring(start, pos - start);
                long whole;
                if (number.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
                {
                    return whole;
                }
                return double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
            }

            private void Expect(string word)
            {
                if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0)
                {
                    throw new FormatException();
                }
                pos += word.Length;
            }

            private char Peek()
            {
                return pos < text.Length ? text[pos] : '\0';
            }

            private char Next()
            {
                if (pos >= text.Length)
                {
                    throw new FormatException();
                }
                return text[pos++];
            }
        }
    }
}
