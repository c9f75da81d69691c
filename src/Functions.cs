/*
 * Static helpers that the rest of the program calls to turn XML attribute text into numbers,
 * booleans and PowerPoint colours, merge named styles into attribute tables, and fill "%key%"
 * placeholders in an XML tree. ReadXmlStyles builds the style table that GetMergedXmlAttributes
 * later draws on, and the GetRemoveAttrib methods consume entries from the merged table one by
 * one. ReplaceInXmlNode walks a tree recursively and hands each attribute and leaf node to
 * InsertReplacements, which can swap a node for parsed HTML through HtmlParser. The remaining
 * members cover case-insensitive string search, file and resource reading, and killing processes
 * by executable name.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Globalization;
using Microsoft.Win32;
using Microsoft.Office.Interop;
using Microsoft.Office.Core;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;

using PPT = Microsoft.Office.Interop.PowerPoint;


namespace PowerPointCreator
{
    public static class Functions
    {
        /// <summary>
        /// Setting the attributes to Archive alone replaces every other flag the file had, ReadOnly
        /// included, rather than clearing ReadOnly only.
        /// </summary>
        public static void RemoveWriteProtection (string s_File)
        {
            try
            {
                File.SetAttributes(s_File, FileAttributes.Archive);
            }
            catch
            {
                // Ignore errors, e.g. if file doesn't exist.
            }
        }

        public static void ExecuteFile (string s_File, ProcessWindowStyle e_Wnd)
        {
            // Disposing the Process object releases only this handle; the started program keeps
            // running.
            using (Process p = new Process())
            {
                p.StartInfo.FileName    = s_File;
                p.StartInfo.WindowStyle = e_Wnd;

                p.Start();
            }
        }

        public static string TerminatePath (string s_Path)
        {
            // Null or empty gives "" rather than "\\", so an unset path never turns into a root
            // path.
            if ((s_Path == null) || (s_Path.Length == 0))
            {
                return "";
            }

            if (!s_Path.EndsWith("\\"))
            {
                s_Path += "\\";
            }

            return s_Path;
        }

        /// <summary>
        /// Null and DBNull both become "", so callers can test the result's Length without a null
        /// check.
        /// </summary>
        public static string ToStr (this object o_Value)
        {
            if ((o_Value == null) || (o_Value == DBNull.Value))
            {
                return "";
            }

            if (o_Value is DateTime)
            {
                // Day and month carry no leading zeros, so the day-month-year string changes
                // length with the date.
                return ((DateTime) o_Value).ToString("d-M-yyyy");
            }

            if (o_Value is double)
            {
                return ((double) o_Value).ToString();
            }

            if (o_Value is decimal)
            {
                return ((decimal) o_Value).ToString();
            }

            return o_Value.ToString();
        }

        public static bool ToBool (object o_Value)
        {
            string s_Val = ToStr(o_Value);

            // Only "true" and "msoTrue", in any letter case, count as true; "1", "yes" and "" all
            // give false.
            return ((s_Val.ToUpper() == "TRUE") || (s_Val.ToUpper() == "MSOTRUE"));
        }

        public static MsoTriState ToMsoBool (object o_Value)
        {
            return ToBool(o_Value) ? MsoTriState.msoTrue : MsoTriState.msoFalse;
        }

        public static int ToInt (this object o_Value)
        {
            if (o_Value == null)
            {
                return 0;
            }

            if (o_Value is int)
            {
                return (int) o_Value;
            }

            string s_Number = ToStr(o_Value);

            // A first character other than '-' or a digit gives 0 without throwing, so "+5", " 5"
            // and "abc" all return 0.
            if ((s_Number.Length == 0) ||
               ((s_Number[0] != '-') && !Char.IsDigit(s_Number[0])))
            {
                return 0;
            }

            int s32_Pos = s_Number.IndexOf(",");

            // Anything from the first comma on is cut off, so "12,75" gives 12: the fraction is
            // dropped, not rounded. A comma at index 0 is left in place and makes the conversion
            // fail, giving 0.
            if (s32_Pos > 0)
            {
                s_Number = s_Number.Substring(0, s32_Pos);
            }

            try
            {
    			return Convert.ToInt32(s_Number);
            }
            catch
            {
                return 0;
            }
        }

        public static float ToFloat (this string s_In)
        {
            // Commas become dots before parsing with the invariant culture, so "1,5" and "1.5"
            // both give 1.5. Text with both separators, such as "1.234,5", turns into "1.234.5",
            // fails to parse and gives 0.
            s_In = s_In.Replace(',', '.');

            try
            {
                return Convert.ToSingle(s_In, CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Accepts three forms: "0x1F" is hex and gives 31; "#RRGGBB" is a colour; anything else is
        /// read as decimal. Each bad value throws with the text quoted in the message.
        /// </summary>
        public static int NumberToInt (string s_Number)
        {
            int s32_Num;

            if (s_Number.StartsWith("0x"))
            {
                s_Number = s_Number.Substring(2);

                try
                {
                    s32_Num = Convert.ToInt32(s_Number, 16);
                }
                catch
                {
                    throw new Exception("Invalid Hexadecimal value: 0x" + s_Number);
                }
            }
            else if (s_Number.StartsWith("#"))
            {
                s_Number = s_Number.Substring(1);

                if (s_Number.Length != 6)
                {
                    throw new Exception("Invalid Color value: " + s_Number);
                }

                try
                {
                    int b = Convert.ToInt32(s_Number.Substring(4, 2), 16);
                    int g = Convert.ToInt32(s_Number.Substring(2, 2), 16);
                    int r = Convert.ToInt32(s_Number.Substring(0, 2), 16);

                    // Note: PowerPoint color values are in a reverse RGB order!
                    s32_Num = r + 256 * (g + 256 * b);
                }
                catch
                {
                    throw new Exception("Invalid Color value: #" + s_Number);
                }
            }
            else
            {
                try
                {
                    s32_Num = Convert.ToInt32(s_Number);
                }
                catch
                {
                    throw new Exception("Invalid Integer value: " + s_Number);
                }
            }

            return s32_Num;
        }

        /// <summary>
        /// Each child element of "Styles" becomes one entry keyed by its element name. A later
        /// element with the same name overwrites an earlier one.
        /// </summary>
        public static Hashtable ReadXmlStyles (XmlNode x_Root)
        {
            Hashtable i_Styles = new Hashtable();

            XmlNode x_Styles = XML.FindSubNode(x_Root, "Styles");

            if (x_Styles != null)
            {
                foreach (XmlNode x_Node in x_Styles.ChildNodes)
                {
                    // Only elements are styles; a comment or text has no attributes.
                    if (!(x_Node is XmlElement))
                    {
                        continue;
                    }

                    // Passing null for the style table means a style's own Style attribute is
                    // neither resolved nor copied, so one style cannot build on another.
                    i_Styles[x_Node.Name] = GetMergedXmlAttributes(x_Node, null);
                }
            }

            return i_Styles;
        }

        /// <summary>
        /// Builds one flat name-to-text table for a node. Styles named in its comma-separated Style
        /// attribute are applied left to right, and the node's own attributes are applied last.
        /// With Style="A, B" a key defined in both A and B takes B's value, and a key set on the
        /// node itself overrides both.
        /// </summary>
        public static Hashtable GetMergedXmlAttributes (XmlNode x_Node, Hashtable i_AllStyles)
        {
            Hashtable i_Merged = new Hashtable();
            XmlAttribute x_StyleAttrib;

            x_StyleAttrib = x_Node.Attributes["Style"];

            if ((i_AllStyles != null) && (x_StyleAttrib != null))
            {
                string s_Name = x_StyleAttrib.InnerText;

                foreach (string s_One in s_Name.Split(','))
                {
                    // Each name is trimmed, so "A, B" and "A,B" find the same styles.
                    Hashtable i_Style = (Hashtable) i_AllStyles[s_One.Trim()];

                    if (i_Style == null)
                    {
                        // The message quotes the whole Style attribute, not only the name that
                        // failed to resolve.
                        throw new Exception("Undefined Style: " + x_StyleAttrib.InnerText);
                    }

                    foreach (string s_Key in i_Style.Keys)
                    {
                        i_Merged[s_Key] = i_Style[s_Key];
                    }
                }
            }

            foreach (XmlAttribute x_Attrib in x_Node.Attributes)
            {
                if (x_Attrib.Name != "Style")
                {
                    i_Merged[x_Attrib.Name] = x_Attrib.InnerText;
                }
            }

            return i_Merged;
        }

        /// <summary>
        /// Reading a key also removes it from the table, so a second call for the same key falls
        /// back to the default, and the entries left afterwards are those no call has consumed. A
        /// null default makes the key mandatory and throws, naming s_Shape in the message.
        /// </summary>
        public static string GetRemoveAttribStr
            (string                s_Shape,
             Hashtable             i_Attribs,
             string                s_Key,
             object                o_Default)
        {
            if (i_Attribs.ContainsKey(s_Key))
            {
                // The cast assumes string values, which is what GetMergedXmlAttributes stores.
                string s_Val = (string) i_Attribs[s_Key];

                i_Attribs.Remove(s_Key);

                return ToStr(s_Val);
            }

            if (o_Default != null)
            {
                return o_Default.ToString();
            }

            throw new Exception("The Attribute '" + s_Key + "' is mandatory.\n" +
                                "It must be specified for every " + s_Shape);
        }

        public static int GetRemoveAttribInt
            (string                s_Shape,
             Hashtable             i_Attribs,
             string                s_Key,
             object                o_Default)
        {
            // A default such as 5 goes through ToString and ToInt, so it comes back as 5; a
            // present but non-numeric value gives 0 instead of throwing.
            string s_Val = GetRemoveAttribStr(s_Shape, i_Attribs, s_Key, o_Default);

            return ToInt(s_Val);
        }

        /// <summary>
        /// Splits off the first word and leaves the rest in s_Text. Leading whitespace stays in the
        /// returned word: "  ab cd" returns "  ab" and leaves " cd". A blank or empty input returns
        /// all of it and leaves "".
        /// </summary>
        public static string ExtractFirstWord (ref string s_Text)
        {
            int s32_Pos = 0;

            // First skip leading whitespaces

            while ((s32_Pos < s_Text.Length) && Char.IsWhiteSpace(s_Text[s32_Pos]))
            {
                s32_Pos++;
            }

            // Then run until next whitespace or end of string.

            while ((s32_Pos < s_Text.Length) && !Char.IsWhiteSpace(s_Text[s32_Pos]))
            {
                s32_Pos++;
            }

            string s_Word = s_Text.Substring(0, s32_Pos);

            s_Text = s_Text.Substring(s32_Pos);

            return s_Word;
        }

        /// <summary>
        /// Fills placeholders in x_Node and everything below it. A node with a DataSource attribute
        /// is repeated once per row of that source, and the copies are placed one after another
        /// after the original. In each copy the keys "Source#Column" hold that row's values.
        /// </summary>
        public static void ReplaceInXmlNode (XmlNode x_Node, Hashtable i_Replacements)
        {
            if (i_Replacements == null)
            {
                i_Replacements = new Hashtable();
            }

            XmlAttribute x_Source = null;

            if (x_Node.Attributes != null)
            {
                x_Source = x_Node.Attributes["DataSource"];
            }

            if (x_Source != null)
            {
                string s_DataSource = x_Source.InnerText;
                // The attribute is removed before cloning, so neither the copies nor the recursive
                // call below see DataSource again and repeat the node a second time.
                x_Node.Attributes.Remove(x_Source);

                // The clone is taken before any replacement, so every extra row starts from the
                // unfilled template, not from the previous row's filled text.
                XmlNode x_Clone = x_Node.Clone();

                Object o_Object = i_Replacements[s_DataSource];

                if (!(o_Object is DataSource))
                {
                    throw new Exception("The DataSource '" + s_DataSource +
                                        "' is missing in the Replacements Hashtable!");
                }

                DataSource i_DataSource = (DataSource) o_Object;

                // A copy of the table is used, so the row keys reach only this subtree and the
                // caller's table stays unchanged. Keys from the outer table remain visible inside
                // each row.
                Hashtable i_RowReplacements = (Hashtable) i_Replacements.Clone();

                // With zero rows the loop body never runs: the node stays in place with its
                // DataSource attribute removed and its placeholders unfilled.
                for (int r = 0; r < i_DataSource.RowCount; r++)
                {
                    foreach (string s_Col in i_DataSource.ColumnNames)
                    {
                        i_RowReplacements[s_DataSource + "#" + s_Col] = i_DataSource.GetValueAt(s_Col, r);
                    }

                    if (r > 0)
                    {
                        // Each new copy goes after the node handled last, so rows 0, 1, 2 come out
                        // in order in the document.
                        XmlNode x_New = x_Node.ParentNode.InsertAfter(x_Clone.Clone(), x_Node);

                        x_Node = x_New;
                    }

                    ReplaceInXmlNode(x_Node, i_RowReplacements);
                }

                return;
            }
            else if (x_Node.Attributes != null)
            {
                foreach (XmlAttribute x_Attrib in x_Node.Attributes)
                {
                    InsertReplacements(x_Attrib, i_Replacements);
                }
            }

            // Only nodes without children are replaced as a whole. An element's text is reached
            // through its child text nodes, and attributes were handled above.
            if (x_Node.ChildNodes.Count > 0)
            {
                foreach (XmlNode x_Child in x_Node.ChildNodes)
                {
                    ReplaceInXmlNode(x_Child, i_Replacements);
                }
            }
            else
            {
                InsertReplacements(x_Node, i_Replacements);
            }
        }

        /// <summary>
        /// The text must be exactly "%key%" with nothing around it. "%Title%" looks up "Title",
        /// while "Name: %Title%" is left unchanged. A key missing from the table throws.
        /// </summary>
        private static void InsertReplacements (object o_XmlObject, Hashtable i_Replacements)
        {
            string s_Text = null;

            if (o_XmlObject is XmlNode)
            {
                s_Text = ((XmlNode) o_XmlObject).InnerText;
            }
            else if (o_XmlObject is XmlAttribute)
            {
                s_Text = ((XmlAttribute) o_XmlObject).InnerText;
            }
            else
            {
                throw new Exception("Invalid object passed!");
            }

            if (!s_Text.StartsWith("%") || !s_Text.EndsWith("%"))
            {
                return;
            }

            string s_Key = s_Text.Substring(1, s_Text.Length-2);
            string s_Repl = (string) i_Replacements[s_Key];

            if (s_Repl == null)
            {
                throw new Exception("The Key " + s_Text + " is missing in the Replacements Hashtable!");
            }

            if (!(o_XmlObject is XmlAttribute))
            {
                // Replacement for node text.

                XmlNode x_Node = (XmlNode) o_XmlObject;

                // A value beginning with "<HTML>", in any letter case, is parsed through
                // HtmlParser.HtmlToXml. The first top-level node of the result then takes the
                // placeholder node's place in the tree; a plain value only replaces the text.
                if (s_Repl.ToUpper().StartsWith("<HTML>"))
                {
                    XmlDocument x_Doc = new XmlDocument();

                    try
                    {
                        x_Doc.LoadXml(HtmlParser.HtmlToXml(s_Repl));
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Invalid HTML code for replacement Key " + s_Text + "\n" +
                                            e.Message);
                    }

                    // ImportNode is needed because a node from another XmlDocument cannot be
                    // inserted into this one directly.
                    XmlNode x_Import = x_Node.OwnerDocument.ImportNode(x_Doc.FirstChild, true);

                    x_Node.ParentNode.ReplaceChild(x_Import, x_Node);
                }
                else
                {
                    x_Node.InnerText = s_Repl;
                }
            }
            else
            {
                // Replacement for node attribute.

                XmlAttribute x_Attrib = (XmlAttribute) o_XmlObject;

                // Attribute values are trimmed, while node text is kept with its surrounding
                // whitespace.
                x_Attrib.InnerText = s_Repl.Trim();
            }
        }

        /// <summary>
        /// s_ResourceName must be the full manifest resource name inside the executing assembly;
        /// the whole resource is returned as text.
        /// </summary>
        public static string ReadStringResource (string s_ResourceName)
        {
            Assembly  i_Assembly = System.Reflection.Assembly.GetExecutingAssembly();
    		Stream    i_Str      = i_Assembly.GetManifestResourceStream(s_ResourceName);
    		using (StreamReader i_Reader = new StreamReader(i_Str))
    		{
    			return i_Reader.ReadToEnd();
    		}
        }

        public static string ReadFileIntoString (string s_Path, Encoding e_Enc)
        {
    		FileStream    i_File   = null;
    		StreamReader  i_Reader = null;

  		    // The finally block closes the reader and the file both after a normal return and when
  		    // opening or reading throws.
  		    try
  		    {
                i_File = File.OpenRead(s_Path);
    		    i_Reader = new StreamReader(i_File, e_Enc);

    		    return i_Reader.ReadToEnd().Trim();
  		    }
  		    finally
  		    {
    		    if (i_Reader != null)
    		    {
      			    i_Reader.Close();
    		    }
    		    if (i_File != null)
    		    {
      			    i_File.Close();
    		    }
  		    }
        }

        public static string GetRelFile (string s_RelPath)
        {
            // The path is resolved against the current working directory, which need not be the
            // executable's folder. An absolute s_RelPath passes through Combine unchanged.
            return Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), s_RelPath));
        }

        /// <summary>
        /// Writes s32_Index as letters, using the table's length (25) as the base, with the last
        /// letter as the lowest digit. It is padded with "A" up to s32_MinDigits: 0 with 2 digits
        /// gives "AA", and 26 with 1 digit gives "BB", since 26 % 25 = 1 ("B") and then 1 % 25 = 1
        /// ("B").
        /// </summary>
        public static string ToIndexer (this int s32_Index, int s32_MinDigits)
        {
            string[] IndexTable = "A B C D E F G H I K L M N O P Q R S T U V W X Y Z".Split();

            string s_Result = "";

            while ((s32_MinDigits > 0) || (s32_Index > 0))
            {
                s_Result     = IndexTable[s32_Index % IndexTable.Length] + s_Result;
                s32_Index    = s32_Index / IndexTable.Length;
                s32_MinDigits--;
            }

            return s_Result;
        }

        /// <summary>
        /// Case-insensitive replace-all. The search resumes after the inserted text, so a new value
        /// that contains the old one is not replaced again; replacing "a" with "aa" in "Aa" gives
        /// "aaaa". An empty or null s_Old matches nothing, and the input comes back unchanged.
        /// </summary>
        public static string Replace (string s_In, string s_Old, string s_New)
        {
            if (s_In == null)
            {
                return "";
            }

            int s32_Pos = 0;

            for (;;)
            {
                s32_Pos = IndexOf(s_In, s_Old, s32_Pos);

                if (s32_Pos < 0)
                {
                    return s_In;
                }

                s_In = Replace(s_In, s32_Pos, s_Old.Length, s_New);
                s32_Pos += s_New.Length;
            }
        }

        public static string Replace
            (string                s_String,
             int                   s32_Start,
             int                   s32_Length,
             string                s_NewValue)
        {
            if (s_String == null)
            {
                return "";
            }

            s_String = s_String.Remove(s32_Start, s32_Length);
            s_String = s_String.Insert(s32_Start, s_NewValue);

            return s_String;
        }

        public static int IndexOf (string s_Source, string s_Value, int s32_StartPos)
        {
            // An empty string returns -1, unlike String.IndexOf, which reports a match at the
            // start position for an empty value.
            if ((s_Source == null) || (s_Value == null) ||
                (s_Source.Length == 0) || (s_Value.Length == 0))
            {
                return -1;
            }

            return CultureInfo.InvariantCulture.CompareInfo.IndexOf(s_Source, s_Value,
                                                                    s32_StartPos, CompareOptions.IgnoreCase);
        }

        public static int LastIndexOf (string s_Source, string s_Value, object o_StartPos)
        {
            if ((s_Source == null) || (s_Value == null) ||
                (s_Source.Length == 0) || (s_Value.Length == 0))
            {
                return -1;
            }

            int s32_StartPos;

            // An int start is clamped to the string, so -5 becomes 0 and 999 becomes the last
            // index. Any other object, null included, means searching backwards from the end.
            if (o_StartPos is int)
            {
                s32_StartPos = Math.Max(0, Math.Min((int) o_StartPos, s_Source.Length-1));
            }
            else
            {
                s32_StartPos = s_Source.Length-1;
            }

            return CultureInfo.InvariantCulture.CompareInfo.LastIndexOf(s_Source, s_Value,
                                                                        s32_StartPos, CompareOptions.IgnoreCase);
        }

        /// <summary>
        /// Treats each character as one byte and decodes the bytes as UTF-8, so the two characters
        /// 0xC3 0xA9 become "é". A character above 0xFF shows the text is not of that form, and it
        /// is returned unchanged.
        /// </summary>
        public static string DecodeUtf8 (string s_Input)
        {
            byte[] arr = new byte[s_Input.Length];

            for (int i = 0; i < s_Input.Length; i++)
            {
                if (s_Input[i] > 0xff)
                {
                    return s_Input;
                }

                arr[i] = (byte) s_Input[i];
            }

            return Encoding.UTF8.GetString(arr);
        }

        public static string TrimHtml (string s_Html)
        {
            if (s_Html.Length == 0)
            {
                return "";
            }

            // Remember the white spaces and add it back to the Html
            // text after the trim since PPT14 removes trailing spaces.

            char c_Begin = s_Html[0];
            char c_End   = s_Html[s_Html.Length-1];

            // Any run of whitespace at either end is reduced to one space. A string of only blanks
            // becomes a single space, because the trailing space is added only when non-blank text
            // remains.
            string s_Trimmed = s_Html.Trim();

            if (Char.IsWhiteSpace(c_Begin))
            {
                s_Trimmed = " " + s_Trimmed;
            }

            if (Char.IsWhiteSpace(c_End) && (s_Trimmed.Trim().Length > 0))
            {
                s_Trimmed += " ";
            }

            return s_Trimmed;
        }

        /// <summary>
        /// Returns null when the delimiter is absent. The second part starts one character after
        /// the delimiter's start, so with a one-character delimiter "a=b=c" gives "a" and "b=c".
        /// </summary>
        public static string[] SplitAtFirst (this string s_String, string s_Delim)
        {
            int s32_Pos = s_String.IndexOf(s_Delim);

            if (s32_Pos < 0)
            {
                return null;
            }

            string[] s_Res = new string[2];

            s_Res[0] = s_String.Substring(0, s32_Pos);
            s_Res[1] = s_String.Substring(s32_Pos + 1);

            return s_Res;
        }

        /// <summary>
        /// Kills every process whose main module name equals s_ExeName, ignoring case, such as
        /// "POWERPNT.EXE". Processes whose module cannot be read keep an empty name and so never
        /// match.
        /// </summary>
        public static void KillApplication (string s_ExeName, LogView i_LogView)
        {
            // Retrieve all running processes on local machine.
            Process[] pro = Process.GetProcesses();

            foreach (Process proc in pro)
            {
                string s_Module = "";

                try
                {
                    if (String.Compare(proc.ProcessName, "System", true) == 0)
                    {
                        continue;
                    }

                    s_Module = proc.MainModule.ModuleName;
                }
                catch
                {
                    // Ignore error. Can happen if process is protected, or has exited since the
                    // list was read.
                }

                if (String.Compare(s_Module, s_ExeName, true) == 0)
                {
                    // Stop process.
                    if (i_LogView != null)
                    {
                        i_LogView.Write(LogView.eType.Info, "Killing process: " + s_ExeName);
                    }

                    proc.Kill();
                    // Each kill is followed by a three-second wait, so killing several matching
                    // processes takes that long for each one.
                    Thread.Sleep(3 * 1000);
                }
            }
        }
    }
}
