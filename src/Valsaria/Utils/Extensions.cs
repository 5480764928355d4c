/*
 * Groups small extension helpers for strings, lists, comparable values and dates, plus JSON
 * validation through Json.NET and HTML-to-text conversion through HtmlAgilityPack. The HTML
 * conversion is the one multi-method path: ConvertHtml parses the markup and passes the root node
 * to ConvertTo, which recurses through ConvertContentTo for each child and writes the surviving
 * text to one StringWriter. Shuffle draws from the single shared rng field.
 */
using System;
using System.Collections.Generic;
using HtmlAgilityPack;
using Newtonsoft.Json.Linq;

namespace Valsaria.Utils
{
    public static class Extensions
    {
        /// <summary>
        /// Uppercases the first character and every character that follows a space; all other
        /// characters, including those after tabs or newlines, are left as they are, so "hello
        /// wORLD" becomes "Hello WORLD". An empty string yields an empty string, and a null
        /// receiver throws on ToCharArray. ToUpper uses the current culture, and only the first
        /// character of its result is kept, so the length never changes.
        /// </summary>
        public static string CapitalizeFirst(this string str)
        {
            var data = str.ToCharArray();

            for (int i = 0; i < data.Length; i++)
            {
                if (i == 0)
                {
                    data[i] = data[i].ToString().ToUpper().ToCharArray()[0];
                }
                else if (data[i - 1] == ' ')
                {
                    data[i] = data[i].ToString().ToUpper().ToCharArray()[0];
                }
            }

            str = new string(data);

            return str;
        }

        /// <summary>
        /// Only spaces are percent-encoded; other reserved or non-ASCII characters go to Uri
        /// unchanged, and the constructor throws UriFormatException for a string that is not a
        /// valid absolute URI.
        /// </summary>
        public static Uri WebUrl(this string str)
        {
            var  s = str.Replace(" ", "%20");
            return new Uri(s);
        }


        /// <summary>
        /// One instance shared by every Shuffle call, so consecutive shuffles draw from the same
        /// sequence.
        /// </summary>
        private static Random rng = new Random();

        /// <summary>
        /// Fisher–Yates shuffle in place: as n walks down from Count−1 to 1, element n is swapped
        /// with a random index in 0..n. For three items it makes two swaps, first picking from
        /// indices 0–2 for the last slot, then from 0–1 for the middle one. Lists with 0 or 1 items
        /// are left unchanged.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            var n = list.Count;
            while (n > 1)
            {
                n--;
                int k = rng.Next(n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// Returns min when val compares below it, max when val compares above it, and val itself
        /// otherwise; e.g. 15.Clamp(0, 10) gives 10 and (-3).Clamp(0, 10) gives 0.
        /// </summary>
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            if (val.CompareTo(max) > 0) return max;
            return val;
        }

        /// <summary>
        /// Counts whole seconds from the origin built here. The date's Kind is not considered, so
        /// local and UTC values are treated alike, and the fractional part is truncated: a value 1
        /// day, 12 hours and 0.9 seconds after the origin gives 129600.
        /// </summary>
        public static int TimeStamp(this DateTime date)
        {
            return (int)date.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
        }

        public static bool IsValidJson(this string strInput)
        {

            strInput = strInput.Trim();
            // The input must have matching outer brackets before parsing is tried, so bare JSON
            // scalars such as 42 or "text" return false. Surrounding whitespace is removed by the
            // Trim, and a null input throws there.
            if ((strInput.StartsWith("{") && strInput.EndsWith("}")) || //For object
                (strInput.StartsWith("[") && strInput.EndsWith("]"))) //For array
            {
                // Any parse failure, not only a JsonReaderException, is reported as false instead
                // of being thrown.
                try
                {
                    var obj = JToken.Parse(strInput);
                    return true;
                }
                catch (Newtonsoft.Json.JsonReaderException)
                {
                    return false;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Returns the visible text of the markup, concatenated with no separators except a CRLF
        /// written before each p element; e.g. "&lt;p&gt;a&lt;/p&gt;&lt;p&gt;b&amp;amp;c&lt;/p&gt;"
        /// becomes "\r\na\r\nb&amp;c".
        /// </summary>
        public static string ConvertHtml(this string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            var writer = new System.IO.StringWriter();
            ConvertTo(doc.DocumentNode, writer);
            writer.Flush();
            return writer.ToString();
        }

        private static void ConvertContentTo(HtmlNode node, System.IO.TextWriter outText)
        {
            foreach (var subnode in node.ChildNodes)
            {
                ConvertTo(subnode, outText);
            }
        }

        /// <summary>
        /// Comments are dropped, text inside script and style is skipped, whitespace-only text is
        /// dropped, and entities are decoded. Elements other than p add nothing of their own, so
        /// "&lt;b&gt;a&lt;/b&gt;&lt;i&gt;b&lt;/i&gt;" yields "ab".
        /// </summary>
        public static void ConvertTo(HtmlNode node, System.IO.TextWriter outText)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Comment:
                    // don't output comments
                    break;

                case HtmlNodeType.Document:
                    ConvertContentTo(node, outText);
                    break;

                case HtmlNodeType.Text:
                    // script and style must not be output
                    var parentName = node.ParentNode.Name;
                    string html;
                    if ((parentName == "script") || (parentName == "style"))
                        break;

                    // get text
                    html = ((HtmlTextNode)node).Text;

                    // is it in fact a special closing node output as text?
                    if (HtmlNode.IsOverlappedClosingElement(html))
                        break;

                    // check the text is meaningful and not a bunch of whitespaces
                    if (html.Trim().Length > 0)
                    {
                        // The text is written untrimmed, so spacing inside meaningful text is
                        // kept.
                        outText.Write(HtmlEntity.DeEntitize(html));
                    }
                    break;

                case HtmlNodeType.Element:
                    string name = node.Name;


                    if (name == "p")
                    {
                        outText.Write("\r\n");
                    }

                    if (node.HasChildNodes)
                    {
                        ConvertContentTo(node, outText);
                    }
                    break;
            }
        }

    }

}
