using System;
using M = Microsoft.Office.Core;
using Pp = Microsoft.Office.Interop.PowerPoint;
using System.Xml;

namespace PowerPointCreator
{
	// Class used to format text.
	public class TxtRangeFormat
	{
	#region --- Declarations ---

		Pp.Shape mi_TxtBox;		// Text box shape.
		bool mb_Apply;			// True if format needs to be applied to new text.
		string ms_FontFamily;	// New default font.
		float mf_FontSize;		// New default font size.
		int ms32_Color;			// New default color.
		M.MsoTriState mb_Bold;	// New bold flag.
		M.MsoTriState mb_Italic;// New italic flag.
		M.MsoTriState mb_Underline;	// New underline flag.
		/// <summary>
		/// Static, so a pending list marker set by one instance is seen by the next Append of any
		/// instance, including copies.
		/// </summary>
		static bool mb_List;	// Converting a list item.

		#endregion

	#region --- Construct ---

		// Make a copy of the default format.
		public TxtRangeFormat(Pp.Shape i_TxtBox)
		{
			mi_TxtBox = i_TxtBox;
			mb_Apply = false;
			Pp.Font i_Font = i_TxtBox.TextFrame.TextRange.Font;
			ms_FontFamily = i_Font.Name;
			mf_FontSize = i_Font.Size;
			ms32_Color = i_Font.Color.RGB;
			mb_Bold = i_Font.Bold;
			mb_Italic = i_Font.Italic;
			mb_Underline = i_Font.Underline;
			mb_List = false;
		}

		// Copy constructor.
		public TxtRangeFormat(TxtRangeFormat i_Format)
		{
			mi_TxtBox = i_Format.mi_TxtBox;
			mb_Apply = i_Format.mb_Apply;
			ms_FontFamily = i_Format.ms_FontFamily;
			mf_FontSize = i_Format.mf_FontSize;
			ms32_Color = i_Format.ms32_Color;
			mb_Bold = i_Format.mb_Bold;
			mb_Italic = i_Format.mb_Italic;
			// mb_List is static and is not copied; a copy shares the pending list state.
			mb_Underline = i_Format.mb_Underline;
		}

	#endregion

	#region --- Interface ---

		// Append the specified text.
		// Returns false if MaxHeight was specified and exceeded; the new text is then deleted.
		public bool Append(string s_Word, float f_MaxHeight)
		{
			// check for blank string.
			if (s_Word.Length == 0)
				return true;

			// Make a text range at the end of the textbox.
			Pp.TextRange i_TxtRg = mi_TxtBox.TextFrame.TextRange;
			int s32_Marker = 0;		// Length of the list marker inserted before this word.
			
			// Special case if we are inserting a list item.
			if (mb_List)
			{
				// Cleared before inserting so the marker is emitted once per LI node.
				mb_List = false;
				// Forces the saved format onto the word text, since the marker's Wingdings font
				// would otherwise carry over.
				mb_Apply = true;
				string s_ListChar = "\r \uF077 ";
				i_TxtRg.InsertAfter(s_ListChar);
				s32_Marker = s_ListChar.Length;

				// set the format for the list character
				int s32_Len = i_TxtRg.Length;
				// Characters is 1-based: with 10 characters and a 4-character marker, this selects
				// 7 to 10.
				Pp.TextRange i_ListRg = i_TxtRg.Characters(s32_Len + 1 - s_ListChar.Length, s_ListChar.Length);
				i_ListRg.Font.Name = "Wingdings";
				i_ListRg.Font.Size = mf_FontSize;
				i_ListRg.Font.Color.RGB = 0;
				i_ListRg.Font.Italic = M.MsoTriState.msoFalse;
				i_ListRg.Font.Bold = M.MsoTriState.msoFalse;
				i_ListRg.Font.Underline = M.MsoTriState.msoFalse;
			}

			// change carriage return to line feed characters.
			s_Word = s_Word.Replace("\r\n", "\r");
			// Runs after the CRLF pass, so "a\r\nb" becomes "a\rb" and not "a\r\rb".
			s_Word = s_Word.Replace("\n", "\r");

			// append the text
			i_TxtRg.InsertAfter(s_Word);

			// get a range around the new text.
			int s32_Length = i_TxtRg.Length;
			// Same 1-based arithmetic as the marker; only the new text is formatted or deleted.
			Pp.TextRange i_NewRg = i_TxtRg.Characters(s32_Length + 1 - s_Word.Length, s_Word.Length);
			
			// if formatting is pending, set it.
			if (mb_Apply)
			{
				// Formatting is applied once; later Appends on this instance inherit the text
				// box's run format.
				mb_Apply = false;
				i_NewRg.Font.Name = ms_FontFamily;
				i_NewRg.Font.Size = mf_FontSize;
				i_NewRg.Font.Color.RGB = ms32_Color;
				i_NewRg.Font.Bold = mb_Bold;
				i_NewRg.Font.Italic = mb_Italic;
				i_NewRg.Font.Underline = mb_Underline;
			}

            // If we have exceeded the height, delete what we added.
			if (f_MaxHeight > 0 && mi_TxtBox.Height > f_MaxHeight)
			{
					 // The height is checked after insertion; the new word is removed together with
					 // a list marker inserted for it, which stays pending.
					 i_TxtRg.Characters(s32_Length + 1 - s_Word.Length - s32_Marker, s_Word.Length + s32_Marker).Delete();
					 mb_List = (s32_Marker > 0);
				    return false;
			}
            return true;
		}

		public void TrimText()
		{
			// Make a text range at the end of the textbox.
			Pp.TextRange i_TxtRg = mi_TxtBox.TextFrame.TextRange;
			string s_Orig = i_TxtRg.Text;
			// Count of leading whitespace characters; TrimStart(null) trims all Unicode white
			// space.
			int s32_Leading = s_Orig.Length - s_Orig.TrimStart(null).Length;
			int s32_Trailing = s_Orig.Length - s_Orig.TrimEnd(null).Length;
			// The tail is deleted first so the leading count's positions stay valid.
			if (s32_Trailing > 0)
				i_TxtRg.Characters(1 + s_Orig.Length - s32_Trailing, s32_Trailing).Delete();
			if (s32_Leading > 0)
				i_TxtRg.Characters(1, s32_Leading).Delete();		
		}

		// Set font info from XML HTML text.
		public bool SetXmlData(XmlNode x_Node)
		{
			switch (x_Node.Name.ToUpper())
			{
					// text flagged as html
				case ("HTML"): 
					// Set on every HTML node, even one already parsed, so the next Append gets the
					// current format.
					mb_Apply = true;	// HTML - Mixed may be last item.
					// The attribute marks the node so that a second pass does not add extra
					// carriage returns or trim the text again.
					if (x_Node.Attributes["parsed"] == null)
					{
						((XmlElement)x_Node).SetAttribute("parsed", "true");
						ReplaceInHtmlNode(x_Node);
					}
					return true;

					// List items
				case ("LI"):
					// Picked up by the next Append, which inserts the bullet before that text.
					mb_List = true;
					return true;

					// bold 
				case ("B"):
				case ("STRONG"):
					mb_Bold = M.MsoTriState.msoTrue;
					return true;

					// italic 
				case ("I"):
				case ("EM"):
					mb_Italic = M.MsoTriState.msoTrue;
					return true;

					// underline
				case ("U"):
					mb_Underline = M.MsoTriState.msoTrue;
					return true;

					// big
				case ("BIG"):
					// Relative change; nested BIG tags add 3 points each.
					mf_FontSize += 3;
					return true;

					// small
				case ("SMALL"):
					mf_FontSize -= 3;
					return true;

					// font properties
				case ("FONT"):
					if (x_Node.Attributes == null)
						return false;
					bool b_Changed = false;
					foreach (XmlAttribute x_Attr in x_Node.Attributes)
					{
						switch (x_Attr.Name.ToUpper())
						{
								// FAMILY
							case ("FAMILY"):
								ms_FontFamily = x_Attr.InnerText;
								b_Changed = true;
								break;

								// SIZE
							case ("SIZE"):
								mf_FontSize = Functions.ToFloat(x_Attr.InnerText);
								b_Changed = true;
								break;

								// COLOR
							case ("COLOR"):
								ms32_Color = Functions.NumberToInt(x_Attr.InnerText);
								b_Changed = true;
								break;
						}
					}
					// Returns false when FONT has no recognised attribute, even though the node
					// matched.
					return b_Changed;
			}
			// Unknown tags change nothing and return false.
			return false;
		}

		// Replace text in XmlText nodes and handle <div> and <br>
		private void ReplaceInHtmlNode(XmlNode x_Node)
		{
			if (!x_Node.HasChildNodes)
			{
				// Only leaf text nodes are trimmed; elements with no children are left as they
				// are.
				if (x_Node is XmlText)
				{
					string s_Text = Functions.TrimHtml(x_Node.InnerText);
					x_Node.InnerText = s_Text.Replace("#nbsp;", " ");
				}
			}
			else
			{
				foreach (XmlNode x_Child in x_Node.ChildNodes)
					 ReplaceInHtmlNode(x_Child);
			}

			// Special handling for <br> and <div>
			switch (x_Node.Name.ToUpper())
			{
			 // Children are processed first, so the carriage returns added here are not trimmed
			 // away.
			 case ("DIV"):
				 // For nested <div> add a carriage return to the first child with no children.
				 if (x_Node.PreviousSibling != null)
				 {
					 XmlNode x_Child = x_Node;
					 while (x_Child.FirstChild != null)
						 x_Child = x_Child.FirstChild;
					 // Puts a line break before a DIV that is not the first child, by prefixing
					 // its deepest first descendant.
					 x_Child.InnerText = "\r" + x_Child.InnerText;
				 }
				 // If followed by something other than a <div>, add a carriage return to the last child with no children.
				 if (x_Node.NextSibling != null && x_Node.NextSibling.Name.ToUpper() != "DIV")
				 {
					 XmlNode x_Last = x_Node;
					 while (x_Last.LastChild != null)
						 x_Last = x_Last.LastChild;
					 // A following DIV adds its own leading break, so a trailing break here would
					 // double it.
					 x_Last.InnerText += "\r";
				 }
				 break;

			 case ("BR"):
				 // Setting InnerText on an empty BR gives it a text child holding the break.
				 x_Node.InnerText += "\r";
				 break;
			}
		}

		#endregion

	}
}
