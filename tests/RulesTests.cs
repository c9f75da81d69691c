/*
 * Checks, without PowerPoint, the helper routines that the creator and analyzer use: HTML-to-XML
 * conversion, number and colour parsing, letter indexes and text helpers, style merging, attribute
 * lookup, and placeholder replacement with data sources. Each test states its inputs together with
 * the exact outputs or exception messages expected.
 */
using System;
using System.Xml;
using System.Data;
using System.Collections;
using PowerPointCreator;
using Xunit;

namespace PowerPointCreator.Tests
{
	public class RulesTests
	{
		[Fact]
		public void HtmlToXmlClosesBreaksAndParagraphs_RenamesSpaces_AndKeepsTagsAttributesAndComments()
		{
			// BR becomes <BR/>, P and /P each become a break, &nbsp; becomes #nbsp; and four
			// spaces are appended to the result.
			Assert.Equal("a<BR/>b<BR/><BR/>c#nbsp;d    ", HtmlParser.HtmlToXml("a<br>b<p>c</P>&nbsp;d"));
			Assert.Equal("a<BR/><BR/>c    ", HtmlParser.HtmlToXml("a<P align=\"center\">c</p>"));
			// Unquoted attribute values get quotes; values that are already quoted are kept as
			// they are.
			Assert.Equal("<FONT SIZE=\"30\" COLOR=\"#FF0000\">x</FONT>    ", HtmlParser.HtmlToXml("<FONT SIZE=30 COLOR=\"#FF0000\">x</FONT>"));
			// Comments and XML declarations pass through unchanged, and " />" is written as "/>".
			Assert.Equal("<!-- <a=b> -->x    ", HtmlParser.HtmlToXml("<!-- <a=b> -->x"));
			Assert.Equal("<?xml version=\"1.0\" encoding=\"utf-16\"?><Root><Img src=\"a.png\"/></Root>    ",
				HtmlParser.HtmlToXml("<?xml version=\"1.0\" encoding=\"utf-16\"?><Root><Img src=\"a.png\" /></Root>"));
		}

		[Fact]
		public void ConvertsNumbersAsTemplatesWriteThem()
		{
			// ToInt accepts only plain integers: "12,7" gives 12, while "12.7", "+5" and null give
			// 0; a boxed int is returned as its value.
			Assert.Equal(new int[] { 12, 0, 0, -3, 0, 7 }, new int[] { "12,7".ToInt(), "12.7".ToInt(), "+5".ToInt(), "-3".ToInt(), Functions.ToInt(null), Functions.ToInt(7) });
			// ToFloat takes either a comma or a dot as the decimal separator; "1,000.5" contains
			// both and gives 0.
			Assert.Equal(new float[] { 1.5f, 1.5f, 0 }, new float[] { "1,5".ToFloat(), "1.5".ToFloat(), "1,000.5".ToFloat() });
			// NumberToInt reads 0x hex, decimals and #RRGGBB colours; colours come out with red
			// and blue swapped, so #FF0000 gives 0x0000FF, which is the order PowerPoint's RGB
			// uses.
			Assert.Equal(new int[] { 31, 0x0000FF, 0xFF0000, 12 }, new int[] { Functions.NumberToInt("0x1F"),
				Functions.NumberToInt("#FF0000"), Functions.NumberToInt("#0000FF"), Functions.NumberToInt("12") });
			// A colour needs six hex digits after #, and an upper-case 0X prefix is not read as
			// hex, so "0X1F" fails as an integer.
			string[,] s_Bad = { { "0xZZ", "Invalid Hexadecimal value: 0xZZ" }, { "#fff", "Invalid Color value: fff" },
				{ "#GG0000", "Invalid Color value: #GG0000" }, { "0X1F", "Invalid Integer value: 0X1F" } };
			for (int b = 0; b < s_Bad.GetLength(0); b++)
			{
				Assert.Equal(s_Bad[b, 1], Assert.ThrowsAny<Exception>(delegate { Functions.NumberToInt(s_Bad[b, 0]); }).Message);
			}
		}

		[Fact]
		public void IndexesInBase25_ReplacesIgnoringCase_AndTrimsHtmlToOneSpace()
		{
			// ToIndexer writes a number as letters padded to the given width: 0 at width 2 is AA,
			// 26 at width 1 is BB, and 0 at width 0 is empty.
			Assert.Equal(new string[] { "AA", "BB", "Z", "" }, new string[] { 0.ToIndexer(2), 26.ToIndexer(1), 24.ToIndexer(1), 0.ToIndexer(0) });
			// Matching ignores case, so both X and x are replaced, and inserted text is not
			// searched again.
			Assert.Equal("ayxbyx", Functions.Replace("aXbx", "x", "yx"));
			Assert.Equal(2, Functions.IndexOf("Hello", "LL", 0));
			// TrimHtml shrinks each run of whitespace to a single space rather than removing it;
			// only an empty string stays empty.
			Assert.Equal(new string[] { " a b ", "a ", " ", "" }, new string[] { Functions.TrimHtml("  a b  "),
				Functions.TrimHtml("a  "), Functions.TrimHtml("   "), Functions.TrimHtml("") });
			// Splits only at the first "=", so the rest keeps any further ones.
			Assert.Equal(new string[] { "a", "b=c" }, "a=b=c".SplitAtFirst("="));
		}

		/// <summary>
		/// Parses s_Xml and returns its root element.
		/// </summary>
		static XmlNode Load(string s_Xml)
		{
			XmlDocument x_Doc = new XmlDocument();
			x_Doc.LoadXml(s_Xml);
			return x_Doc.DocumentElement;
		}

		[Fact]
		public void StylesApplyInTheirOrder_OwnAttributesWin_AndAnUndefinedStyleThrows()
		{
			// The comment and the text node inside Styles are skipped; only elements define
			// styles.
			XmlNode x_Root = Load("<Root><Styles><A x=\"1\" y=\"1\" /><!-- B wins -->text<B y=\"2\" z=\"2\" /></Styles>" +
				"<Shapes><TextBox Style=\"A, B\" z=\"3\" /><Line Style=\"A,C\" /></Shapes></Root>");
			Hashtable i_Styles = Functions.ReadXmlStyles(x_Root);
			Hashtable i_Merged = Functions.GetMergedXmlAttributes(x_Root.SelectSingleNode("Shapes/TextBox"), i_Styles);

			// x comes from A, y from B over A, and z from the shape over B; a space after the
			// comma in the Style list is allowed.
			Assert.Equal(3, i_Merged.Count);
			Assert.Equal(new object[] { "1", "2", "3" }, new object[] { i_Merged["x"], i_Merged["y"], i_Merged["z"] });
			// The message repeats the whole Style value, not just the undefined C.
			Assert.Equal("Undefined Style: A,C", Assert.ThrowsAny<Exception>(delegate {
				Functions.GetMergedXmlAttributes(x_Root.SelectSingleNode("Shapes/Line"), i_Styles); }).Message);
		}

		[Fact]
		public void GetRemoveAttribStrTakesTheKeyOut_FallsBackToTheDefault_OrInsistsOnAMandatoryOne()
		{
			Hashtable i_Attribs = new Hashtable();
			i_Attribs["Left"] = "10";
			// A value that has been read is removed from the table; a later call falls back to the
			// default, an int default is returned as text, and a null default makes the attribute
			// mandatory.
			Assert.Equal("10", Functions.GetRemoveAttribStr("TextBox", i_Attribs, "Left", "0"));
			Assert.Empty(i_Attribs);
			Assert.Equal("0", Functions.GetRemoveAttribStr("TextBox", i_Attribs, "Left", 0));
			Assert.Equal("The Attribute 'Left' is mandatory.\nIt must be specified for every TextBox",
				Assert.ThrowsAny<Exception>(delegate { Functions.GetRemoveAttribStr("TextBox", i_Attribs, "Left", null); }).Message);
		}

		[Fact]
		public void ReplaceInXmlNodeRepeatsADataSourceNodeForEachRow_WithoutChangingTheCallersTable()
		{
			DataTable i_Table = new DataTable();
			i_Table.Columns.Add("Name");
			i_Table.Rows.Add("Ann");
			i_Table.Rows.Add("Bob");
			Hashtable i_Repl = new Hashtable();
			i_Repl["People"] = new DataSource(i_Table);
			i_Repl["Top"] = " 40 ";
			XmlNode x_Shapes = Load("<Shapes><Row DataSource=\"People\" Top=\"%Top%\"><Cell>%People#Name%</Cell></Row><End /></Shapes>");

			// The DataSource row is repeated once per table row with %People#Name% filled from
			// that row, the DataSource attribute is dropped, %Top% becomes the trimmed 40 in every
			// copy, and End keeps its place.
			Functions.ReplaceInXmlNode(x_Shapes, i_Repl);

			Assert.Equal("<Shapes><Row Top=\"40\"><Cell>Ann</Cell></Row><Row Top=\"40\"><Cell>Bob</Cell></Row><End /></Shapes>", x_Shapes.OuterXml);
			// The expansion leaves the caller's hashtable with its two original keys.
			Assert.Equal(2, i_Repl.Count);
		}
	}
}
