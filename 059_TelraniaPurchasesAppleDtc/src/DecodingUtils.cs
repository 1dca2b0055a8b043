/*
 * URL-decodes strings and splits query strings into name/value pairs, which the SDK uses to read
 * return deep links. UrlDecode collects bytes: %XX escapes add raw bytes and other characters are
 * encoded with the target encoding, so escapes such as %E2%82%AC reassemble into one character
 * when the bytes are decoded at the end. ParseQueryString splits on '&' and the first '=' and runs
 * both parts through UrlDecode; GetChar, GetInt and WriteCharBytes support the escape parsing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;

namespace Telrania.Purchases.AppleDtc
{
    internal static class DecodingUtils
    {
        // decode with specified encoding
        public static string UrlDecode(string str, Encoding e = null)
        {
            if(str == null)
            {
                return null;
            }

            // With no '%' or '+' there is nothing to decode, so the input is returned unchanged.
            if ((str.IndexOf('%') == -1) && (str.IndexOf('+') == -1))
            {
                return str;
            }

            if (e == null)
            {
                e = Encoding.UTF8;
            }

            long len = str.Length;
            var bytes = new List<byte>();
            int xchar;
            char ch;
            byte[] buf;

            for (var i = 0; i < len; i++)
            {
                ch = str[i];
                // An escape needs two more characters and must not be '%%'; otherwise '%' is
                // copied literally. E.g. "a%20b": GetChar reads "20" as 32, one byte is added, i
                // skips two, giving "a b".
                if (ch == '%' && (i + 2) < len && str[i + 1] != '%')
                {
                    // %uXXXX reads four hex digits as one UTF-16 code unit and skips five
                    // characters when they are valid.
                    if (str[i + 1] == 'u' && i + 5 < len)
                    {
                        xchar = GetChar(str, i + 2, 4);
                        if (xchar != -1)
                        {
                            WriteCharBytes(bytes, (char)xchar, e);
                            i += 5;
                        }
                        else
                        {
                            WriteCharBytes(bytes, '%', e);
                        }
                    }
                    else if ((xchar = GetChar(str, i + 1, 2)) != -1)
                    {
                        WriteCharBytes(bytes, (char)xchar, e);
                        i += 2;
                    }
                    else
                    {
                        // Invalid hex keeps the '%' and lets the following characters be copied on
                        // later iterations.
                        WriteCharBytes(bytes, '%', e);
                    }

                    continue;
                }

                // '+' is form encoding for a space.
                if (ch == '+')
                {
                    WriteCharBytes(bytes, ' ', e);
                }
                else
                {
                    foreach (var b in e.GetBytes(new[] { ch }))
                    {
                        bytes.Add(b);
                    }
                }
            }

            buf = bytes.ToArray();
            return e.GetString(buf);
        }

        /// <summary>
        /// Reads length hex digits starting at offset, e.g. "4A" gives 4*16+10 = 74; any non-ASCII
        /// or non-hex character returns -1.
        /// </summary>
        private static int GetChar(string str, int offset, int length)
        {
            var val = 0;
            var end = length + offset;
            for (var i = offset; i < end; i++)
            {
                var c = str[i];

                if (c > 127)
                {
                    return -1;
                }

                var current = GetInt((byte)c);
                if (current == -1)
                {
                    return -1;
                }

                val = (val << 4) + current;
            }

            return val;
        }

        /// <summary>
        /// Hex digit value for 0-9, a-f and A-F, else -1.
        /// </summary>
        private static int GetInt(byte b)
        {
            var c = (char)b;
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }

            if (c >= 'a' && c <= 'f')
            {
                return (c - 'a') + 10;
            }

            if (c >= 'A' && c <= 'F')
            {
                return (c - 'A') + 10;
            }

            return -1;
        }

        /// <summary>
        /// Values up to 255 are stored as one raw byte so %XX escapes keep their exact byte; larger
        /// characters are encoded with e.
        /// </summary>
        private static void WriteCharBytes(IList<byte> buf, char ch, Encoding e)
        {
            if (ch > 255)
            {
                foreach (var b in e.GetBytes(new[] { ch }))
                {
                    buf.Add(b);
                }
            }
            else
            {
                buf.Add((byte)ch);
            }
        }

        // Parses a query string, the value may for example start with a '?' sign.
        public static NameValueCollection ParseQueryString(string query, Encoding encoding = null)
        {
            var nvc = new NameValueCollection();

            // An empty query gives an empty collection; the length check means a null query
            // throws.
            if (query.Length == 0)
            {
                return nvc;
            }

            var q = query;
            var l = q.Length;
            var qDecoder = l;
            var i = 0;
            var first = true;

            while (i <= l)
            {
                var valueStart = -1;
                var eqNdx = -1;
                // Scans the current segment up to the next '&', noting where the first '=' starts
                // the value.
                for (var j = i; j < qDecoder; j++)
                {
                    if (valueStart == -1 && q[j] == '=')
                    {
                        // just 1st '=' sign
                        valueStart = j + 1;
                    }
                    else if (q[j] == '&')
                    {
                        eqNdx = j;
                        break;
                    }
                }

                if (first)
                {
                    // remove leading '?'
                    first = false;
                    // A leading '?', as in Uri.Query, is skipped only for the first segment.
                    if (q[i] == '?')
                    {
                        i++;
                    }
                }

                string name;
                string value;
                // A segment with no '=' gets a null name and the whole segment as its value.
                if (valueStart == -1)
                {
                    // use name as value
                    name = null;
                    valueStart = i;
                }
                else
                {
                    name = UrlDecode(q.Substring(i, (valueStart - i) - 1), encoding);
                }

                // Without a further '&' the value runs to the end and the loop stops after this
                // entry. E.g. "?a=1&b" yields ("a","1") and (null,"b"); a trailing '&' adds one
                // entry with null name and empty value.
                if (eqNdx < 0)
                {
                    // use rest of string as value
                    i = -1;
                    eqNdx = q.Length;
                }
                else
                {
                    i = eqNdx + 1;
                }

                value = UrlDecode(q.Substring(valueStart, eqNdx - valueStart), encoding);
                // Add keeps repeated names, and the collection's indexer then returns their values
                // joined by commas.
                nvc.Add(name, value);

                if (i == -1)
                {
                    // no more
                    break;
                }
            }

            return nvc;
        }
    }
}
