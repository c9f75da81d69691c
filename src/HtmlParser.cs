/*
 * Rewrites an HTML fragment into markup that XmlDocument.LoadXml can read. HtmlToXml first
 * rewrites the bare BR and P tags and the &nbsp; entity, then copies text between tags unchanged.
 * Each tag goes through GetNextTag, which splits it into a name, attributes and a closing token,
 * and HtmlNode writes it back with every attribute value in double quotes.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Specialized;

namespace PowerPointCreator
{
    public class HtmlParser
    {
        public static string HtmlToXml (string s_Html)
        {
            // Matching ignores case, so "<br>" and "<p>" are rewritten as well. Only the bare
            // forms are changed here: "<br/>" stays as it is, and "<p class=x>" is rewritten
            // below.
            s_Html = Functions.Replace(s_Html, "<BR>", "<BR />");
            s_Html = Functions.Replace(s_Html, "</P>", "");
            s_Html = Functions.Replace(s_Html, "<P>", "<BR /><BR />");
            // XML defines no "nbsp" entity, so leaving "&nbsp;" in place would make LoadXml fail;
            // it is carried through as "#nbsp;" instead.
            s_Html = Functions.Replace(s_Html, "&nbsp;", "#nbsp;");

            // Add 4 spaces to ensure that s32_Pos < s_Html.Length works w/o additional checks.

            s_Html += "    ";

            int s32_Pos = 0;

            StringBuilder s_Xml = new StringBuilder(s_Html.Length * 2);

            for (;;)
            {
                int s32_NextTag = s_Html.IndexOf("<", s32_Pos);

                if (s32_NextTag < 0)
                {
                    s_Xml.Append(s_Html.Substring(s32_Pos));
                    break;
                }

                // Cache everything until the next '<' since here we're not interested in it.

                int s32_End = s32_NextTag - 1;

                if (s32_End >= s32_Pos)
                {
                    s_Xml.Append(s_Html.Substring(s32_Pos, s32_End - s32_Pos + 1));
                }

                s32_Pos = s32_NextTag;

                HtmlNode i_Node = GetNextTag(ref s_Html, ref s32_Pos);

                // A paragraph start with attributes, such as <P align="center">, becomes two line
                // breaks as well, since its end tag is gone; a closed <P ... /> stays.
                if ((String.Compare(i_Node.ms_Open, "<P", true) == 0) && (i_Node.ms_Close == ">"))
                {
                    s_Xml.Append("<BR/><BR/>");
                    continue;
                }

                i_Node.ToString(s_Xml);
            }

            return s_Xml.ToString();
        }

        /// <summary>
        /// Holds one parsed tag: ms_Open is "&lt;" plus the tag name, such as "&lt;font" or
        /// "&lt;/b", and ms_Close is "&gt;", "/&gt;" or "?&gt;". A comment is kept whole in ms_Open
        /// with no close.
        /// </summary>
        private class HtmlNode
        {
            public string     ms_Open     = "";
            public string     ms_Close    = "";
            /// <summary>
            /// An ordered dictionary keeps attributes in their source order. A repeated name keeps
            /// its first position but takes the later value.
            /// </summary>
            public OrderedDictionary mi_Attributes = new OrderedDictionary();

            public void ToString (StringBuilder s_Html)
            {
                s_Html.Append(ms_Open);

                // Attributes come out in their source order, so <?xml version=... encoding=...?> stays valid.
                foreach (string s_Name in mi_Attributes.Keys)
                {
                    s_Html.AppendFormat(" {0}=\"{1}\"", s_Name, mi_Attributes[s_Name]);
                }

                s_Html.Append(ms_Close);
            }
        }

        /// <summary>
        /// Parses the tag starting at the "&lt;" at s32_Pos and leaves s32_Pos just after its end.
        /// &lt;font color="red" size=2&gt; gives ms_Open "&lt;font", the attributes color=red and
        /// size=2, and ms_Close "&gt;". It is written back as &lt;font color="red" size="2"&gt;.
        /// </summary>
        private static HtmlNode GetNextTag (ref string s_Html, ref int s32_Pos)
        {
            HtmlNode i_Node = new HtmlNode();

            int s32_Start = s32_Pos;

            s32_Pos++;

            if ((s_Html[s32_Pos] == '!') &&
                (s_Html[s32_Pos+1] == '-') &&
                (s_Html[s32_Pos+2] == '-'))
            {

                // A comment ends at the first ">" after "<!--", wherever it falls, and is copied
                // as it stands. With no ">" it runs to the end of the input.
                s32_Pos = s_Html.IndexOf(">", s32_Pos);

                if (s32_Pos < 0)
                {
                    s32_Pos = s_Html.Length;
                }
                else
                {
                    s32_Pos++;
                }

                i_Node.ms_Open = s_Html.Substring(s32_Start, s32_Pos-s32_Start);

                return i_Node;
            }

            // Find end of tag.

            while ((s32_Pos+1 < s_Html.Length) &&
                   (!Char.IsWhiteSpace(s_Html[s32_Pos])) &&
                   (s_Html[s32_Pos] != '>'))
            {
                s32_Pos++;
            }

            int s32_AttribOfs = s32_Pos;

            i_Node.ms_Open = s_Html.Substring(s32_Start, s32_AttribOfs-s32_Start);

            // Parse attributes.

            bool  b_InString = false;
            string s_Key = null;

            while (s32_Pos < s_Html.Length)
            {
                if (!b_InString)
                {
                    int s32_Offset = 0;

                    if (s_Html[s32_Pos] == '>')
                    {
                        s32_Offset = 1;
                    }

                    if ((s_Html[s32_Pos] == '/') && (s_Html[s32_Pos+1] == '>'))
                    {
                        s32_Offset = 2;
                    }

                    if ((s_Html[s32_Pos] == '?') && (s_Html[s32_Pos+1] == '>'))
                    {
                        // Used in front of <xml ...> tags

                        s32_Offset = 2;
                    }

                    // Outside a quoted value, text before "=" becomes the key, and text up to the
                    // next whitespace or closing token becomes its value. An attribute with no
                    // "=", such as "checked", is read as a key and then dropped when the tag
                    // closes.
                    if ((s32_Offset > 0) ||
                        ((s_Key == null) && (s_Html[s32_Pos] == '=')) ||
                        ((s_Key != null) && (Char.IsWhiteSpace(s_Html[s32_Pos]))))
                    {
                        // Only '=' may be encoded in value strings.

                        string s_Val = s_Html.Substring(s32_AttribOfs, s32_Pos-s32_AttribOfs);

                        s_Val = s_Val.Trim().Trim('\"');

                        if (s_Html[s32_Pos] == '=')
                        {
                            s32_Pos++;
                        }

                        if (s_Key == null)
                        {
                            s_Key = s_Val;
                        }
                        else
                        {
                            i_Node.mi_Attributes[s_Key] = s_Val;
                            s_Key = null;
                        }

                        s32_AttribOfs = s32_Pos;
                    }

                    if (s32_Offset > 0)
                    {
                        i_Node.ms_Close = s_Html.Substring(s32_Pos, s32_Offset);
                        s32_Pos += s32_Offset;
                        break;
                    }
                }

                // Quote characters switch the string state, so spaces, ">" and "=" inside a quoted
                // value do not end it.
                if (s_Html[s32_Pos] == '\"')
                {
                    b_InString = !b_InString;
                }

                s32_Pos++;
            }

            return i_Node;
        }
    }
}
