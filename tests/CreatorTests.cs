/*
 * Checks PPPcreator, which turns XML slide templates into PowerPoint slides. In a template, the
 * Styles element holds named attribute sets that shapes pull in through Style, and the Shapes
 * element holds TextBox, AutoShape, Line, Picture and Table elements. %Key% placeholders are
 * filled from a Hashtable whose values are either strings or DataSource objects that repeat a node
 * once per data row. The tests drive the creator directly (load, insert, save, close) or go
 * through Helpers.Create, then reopen the saved file and inspect shapes, tables, text runs and
 * fonts.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Text;
using System.Collections;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using PowerPointCreator;
using Xunit;

namespace PowerPointCreator.Tests
{
	public class CreatorTests
	{
		/// <summary>
		/// Title applies styles A then B, so B's size 30 overrides A's 20 while A's Bold stays. Foo
		/// is not a shape property and only causes a logged error. The second Row is repeated once
		/// for each row of the People data source.
		/// </summary>
		const string STAFF_TEMPLATE =
			"<Root><Styles><A TextFrame.TextRange.Font.Size=\"20\" TextFrame.TextRange.Font.Bold=\"msoTrue\" />" +
			"<B TextFrame.TextRange.Font.Size=\"30\" /></Styles><Shapes>" +
			"<TextBox Name=\"Title\" Left=\"10\" Top=\"10\" Width=\"400\" Style=\"A,B\">%Title%</TextBox>" +
			"<AutoShape Left=\"10\" Top=\"60\" Width=\"100\" Height=\"50\" AutoShapeType=\"msoShapeOval\" Fill.ForeColor.RGB=\"%Color%\" Foo=\"1\" />" +
			"<Line BeginX=\"300\" BeginY=\"200\" EndX=\"10\" EndY=\"200\" Shape.Line.DashStyle=\"msoLineDash\" />" +
			"<Picture Left=\"400\" Top=\"60\" Width=\"50\" Height=\"50\">logo.png</Picture>" +
			"<Table Left=\"10\" Top=\"250\" ColumnWidths=\"150,100\"><Row><Cell>Name</Cell><Cell>Age</Cell></Row>" +
			"<Row DataSource=\"People\"><Cell>%People#Name%</Cell><Cell>%People#Age%</Cell></Row></Table>" +
			"</Shapes></Root>";

		[Fact]
		public void CreatesEveryShapeKindWithStylesPlaceholdersAndDataSource_IntoAnExistingPresentation()
		{
			string s_Dir = Helpers.NewFolder();
			// An empty logo.png is enough for the Picture element, and an empty Design.pot is
			// enough for its path to be recorded on the slide.
			File.WriteAllText(Path.Combine(s_Dir, "logo.png"), "");
			File.WriteAllText(Path.Combine(s_Dir, "Design.pot"), "");
			File.WriteAllText(Path.Combine(s_Dir, "staff.xml"), STAFF_TEMPLATE);
			DataTable i_People = new DataTable();
			i_People.Columns.Add("Name");
			i_People.Columns.Add("Age", typeof(int));
			i_People.Rows.Add("Ann", 42);
			i_People.Rows.Add("Bob", 7);
			Hashtable i_Repl = new Hashtable();
			i_Repl["Title"]  = "Staff";
			// The colour has spaces around it; the oval still comes out green, so the replaced
			// value is trimmed before it is parsed.
			i_Repl["Color"]  = " #00FF00 ";
			i_Repl["People"] = new DataSource(i_People);
			// out.ppt is built with one slide holding "First"; the template slide is then inserted
			// in front of it.
			Helpers.Create(s_Dir, null, "<Shapes><TextBox Left=\"1\" Top=\"1\" Width=\"99\">First</TextBox></Shapes>");

			PPPcreator i_Creator = new PPPcreator(s_Dir, false, Helpers.Log);
			i_Creator.LoadPresentation(Path.Combine(s_Dir, "out.ppt"));
			// Index 0 puts the new slide first, which moves "First" to slide 2.
			Assert.Equal(1, i_Creator.InsertTemplateSlide(0, "Design.pot", "staff.xml", i_Repl));
			i_Creator.SavePresentation(Path.Combine(s_Dir, "staff.ppt"));
			i_Creator.ClosePowerPoint();

			Presentation i_Pres = Helpers.Open(Path.Combine(s_Dir, "staff.ppt"));
			Assert.Equal(2, i_Pres.Slides.Count);
			Assert.Equal("First", Helpers.Text(i_Pres.Slides[2].Shapes[1]));
			Slide i_Slide = i_Pres.Slides[1];
			// The inserted slide is expected to carry a fade entry effect.
			Assert.Equal(PpEntryEffect.ppEffectFade, i_Slide.SlideShowTransition.EntryEffect);
			XmlDocument x_Saved = new XmlDocument();
			x_Saved.Load(Path.Combine(s_Dir, "staff.ppt"));
			// The saved file is read as XML here; only the inserted slide records a design, and
			// the slide built with a null design has none.
			Assert.EndsWith("Design.pot", x_Saved.SelectSingleNode("Presentation/Slide[1]/@Design").Value);
			Assert.Null(x_Saved.SelectSingleNode("Presentation/Slide[2]/@Design"));

			Shape i_Title = i_Slide.Shapes[1];
			Assert.Equal("Title", i_Title.Name);
			Assert.Equal("Staff", Helpers.Text(i_Title));
			// 30 comes from style B, applied after A; Bold comes from A because B does not set it.
			Assert.Equal(30, i_Title.TextFrame.TextRange.Font.Size);
			Assert.Equal(MsoTriState.msoTrue, i_Title.TextFrame.TextRange.Font.Bold);

			Shape i_Oval = i_Slide.Shapes[2];
			Assert.Equal(MsoAutoShapeType.msoShapeOval, i_Oval.AutoShapeType);
			Assert.Equal(0x00FF00, i_Oval.Fill.ForeColor.RGB);
			 // An unknown attribute does not stop the slide: it is logged with the name Shape.Foo,
			 // and the remaining shapes are still created.
			 Assert.Contains("Error setting property: The property Shape.Foo does not exist.", Helpers.Log.Text);

			Shape i_Line = i_Slide.Shapes[3];
			Assert.Equal(MsoShapeType.msoLine, i_Line.Type);
			// The line was given from (300,200) to (10,200); PowerPoint stores it as Left 10, Top
			// 200, Width 290 and, being horizontal, Height 0.
			Assert.Equal(new float[] { 10, 200, 290, 0 }, new float[] { i_Line.Left, i_Line.Top, i_Line.Width, i_Line.Height });
			Assert.Equal(MsoLineDashStyle.msoLineDash, i_Line.Line.DashStyle);

			Assert.Equal(MsoShapeType.msoPicture, i_Slide.Shapes[4].Type);

			Table i_Table = i_Slide.Shapes[5].Table;
			// One header row plus one row for each of the two data rows gives 3 rows; the int
			// value 42 appears as the text "42".
			Assert.Equal(3, i_Table.Rows.Count);
			Assert.Equal(new float[] { 150, 100 }, new float[] { i_Table.Columns[1].Width, i_Table.Columns[2].Width });
			Assert.Equal("Ann", Helpers.Text(i_Table.Rows[2].Cells[1].Shape));
			Assert.Equal("42", Helpers.Text(i_Table.Rows[2].Cells[2].Shape));
			Assert.Equal("7", Helpers.Text(i_Table.Rows[3].Cells[2].Shape));
		}

		/// <summary>
		/// Makes s32_Count single-cell rows with the texts r1, r2 and so on.
		/// </summary>
		static string Rows(int s32_Count)
		{
			StringBuilder s_Rows = new StringBuilder();
			for (int r = 1; r <= s32_Count; r++) s_Rows.Append("<Row><Cell>r" + r + "</Cell></Row>");
			return s_Rows.ToString();
		}

		/// <summary>
		/// Collects the first-column texts of the table in shape 1 on every slide, in slide order,
		/// so that a table split across slides reads as one list.
		/// </summary>
		static ArrayList CellTexts(Presentation i_Pres)
		{
			ArrayList i_Texts = new ArrayList();
			for (int s = 1; s <= i_Pres.Slides.Count; s++)
			{
				Table i_Table = i_Pres.Slides[s].Shapes[1].Table;
				for (int r = 1; r <= i_Table.Rows.Count; r++) i_Texts.Add(Helpers.Text(i_Table.Rows[r].Cells[1].Shape));
			}
			return i_Texts;
		}

		[Fact]
		public void TableThatDoesNotFitItsMaxHeightGoesOnOnNextSlide_BetweenDashedBorders()
		{
			// Five rows do not fit under a MaxHeight of 100, so the table continues on a second
			// slide.
			Presentation i_Pres = Helpers.Create(Helpers.NewFolder(), null,
				"<Shapes><Table Left=\"10\" Top=\"10\" ColumnWidths=\"200\" MaxHeight=\"100\">" + Rows(5) + "</Table></Shapes>");

			Assert.Equal(2, i_Pres.Slides.Count);
			// Besides the five texts in order, the list holds one empty entry where the table is
			// split.
			Assert.Equal(new string[] { "r1", "r2", "r3", "", "r4", "r5" }, CellTexts(i_Pres).ToArray());
			Rows i_First = i_Pres.Slides[1].Shapes[1].Table.Rows;
			Rows i_Next  = i_Pres.Slides[2].Shapes[1].Table.Rows;
			// The cut is marked with a dashed bottom border on the last row of the first part and
			// a dashed top border on the first row of the next part; the table's real outer edges
			// stay solid.
			Assert.Equal(MsoLineDashStyle.msoLineDash, i_First[i_First.Count].Cells[1].Borders[PpBorderType.ppBorderBottom].DashStyle);
			Assert.Equal(MsoLineDashStyle.msoLineSolid, i_First[1].Cells[1].Borders[PpBorderType.ppBorderTop].DashStyle);
			Assert.Equal(MsoLineDashStyle.msoLineDash, i_Next[1].Cells[1].Borders[PpBorderType.ppBorderTop].DashStyle);
			Assert.Equal(MsoLineDashStyle.msoLineSolid, i_Next[i_Next.Count].Cells[1].Borders[PpBorderType.ppBorderBottom].DashStyle);

			// A row higher than MaxHeight fits on no slide, so it gets one of its own.
			i_Pres = Helpers.Create(Helpers.NewFolder(), null, "<Shapes><Table Left=\"10\" Top=\"10\" ColumnWidths=\"200\" MaxHeight=\"100\">" +
				"<Row><Cell>r1</Cell></Row><Row Height=\"150\"><Cell>tall</Cell></Row><Row><Cell>r3</Cell></Row></Table></Shapes>");
			// No empty entry appears here, and the 150-high row is neither dropped nor cut.
			Assert.Equal(new string[] { "r1", "tall", "r3" }, CellTexts(i_Pres).ToArray());
		}

		[Fact]
		public void TableWithoutMaxHeightFillsTheSlideBelowIt()
		{
			// With no MaxHeight, the height available is what is left of the slide below Top 400,
			// so the six rows split after r4.
			Presentation i_Pres = Helpers.Create(Helpers.NewFolder(), null,
				"<Shapes><Table Left=\"10\" Top=\"400\" ColumnWidths=\"200\">" + Rows(6) + "</Table></Shapes>");

			Assert.Equal(2, i_Pres.Slides.Count);
			Assert.Equal(new string[] { "r1", "r2", "r3", "r4", "", "r5", "r6" }, CellTexts(i_Pres).ToArray());
		}

		[Fact]
		public void FormatsHtmlText_FromReplacementAndFromTemplate()
		{
			Hashtable i_Repl = new Hashtable();
			// An <html> wrapper marks the value as HTML: B makes text bold, FONT sets size and
			// colour, BR and DIV start paragraphs, &nbsp; becomes a space and LI adds a bullet.
			i_Repl["Body"] = "<html>plain <B>bold</B><FONT SIZE=\"30\" COLOR=\"#FF0000\">red</FONT><BR>next&nbsp;x<DIV>div</DIV>after<LI>item</LI></html>";
			Presentation i_Pres = Helpers.Create(Helpers.NewFolder(), i_Repl, "<Shapes><TextBox Left=\"10\" Top=\"10\" Width=\"600\">%Body%</TextBox>" +
				"<TextBox Left=\"10\" Top=\"100\" Width=\"600\"><HTML>a <U>u</U><BIG>big</BIG><SMALL>s</SMALL><EM>i</EM></HTML></TextBox></Shapes>");

			TextRange i_Text = i_Pres.Slides[1].Shapes[1].TextFrame.TextRange;
			// \r separates paragraphs; the list item is a space, a bullet character from
			// Wingdings, another space and then its text.
			Assert.Equal("plain boldred\rnext x\rdiv\rafter\r \uF077 item", i_Text.Text);
			// Characters(start, length) is 1-based: 1..6 is "plain ", 7..10 is "bold" and 11..13
			// is "red".
			Assert.Equal(MsoTriState.msoFalse, i_Text.Characters(1, 6).Font.Bold);
			Assert.Equal(MsoTriState.msoTrue, i_Text.Characters(7, 4).Font.Bold);
			Font i_Red = i_Text.Characters(11, 3).Font;
			// COLOR #FF0000 gives RGB 255 because PowerPoint keeps red in the low byte.
			Assert.Equal(new object[] { 30f, 255, MsoTriState.msoFalse }, new object[] { i_Red.Size, i_Red.Color.RGB, i_Red.Bold });
			// Character 14 is the paragraph break after "red", which is back at the default size
			// 18, so FONT affects only its own content.
			Assert.Equal(18, i_Text.Characters(14, 1).Font.Size);
			Assert.Equal("Wingdings", i_Text.Characters(i_Text.Length - 5, 1).Font.Name);
			Assert.Equal("Arial", i_Text.Characters(i_Text.Length - 3, 4).Font.Name);

			i_Text = i_Pres.Slides[1].Shapes[2].TextFrame.TextRange;
			// In template HTML, U underlines, BIG and SMALL change the default size 18 to 21 and
			// 15, and EM makes text italic.
			Assert.Equal("a ubigsi", i_Text.Text);
			Assert.Equal(MsoTriState.msoTrue, i_Text.Characters(3, 1).Font.Underline);
			Assert.Equal(new float[] { 18, 21, 15 }, new float[] { i_Text.Characters(1, 1).Font.Size, i_Text.Characters(4, 3).Font.Size, i_Text.Characters(7, 1).Font.Size });
			Assert.Equal(MsoTriState.msoTrue, i_Text.Characters(8, 1).Font.Italic);
		}

		[Fact]
		public void LongTextFillsATextBoxWhole_ButACellOnlyUpToItsMaxHeight()
		{
			string s_Words = "";
			// Sixty words are far more than a 200-wide cell can hold within a MaxHeight of 200.
			for (int w = 1; w <= 60; w++) s_Words += " word" + w;
			s_Words = s_Words.Trim();
			Presentation i_Pres = Helpers.Create(Helpers.NewFolder(), null, "<Shapes><TextBox Left=\"10\" Top=\"10\" Width=\"200\">" + s_Words + "</TextBox>" +
				"<Table Left=\"300\" Top=\"10\" ColumnWidths=\"200\" MaxHeight=\"200\"><Row><Cell>" + s_Words + "</Cell></Row></Table></Shapes>");

			Shape i_Box = i_Pres.Slides[1].Shapes[1];
			Assert.Equal(s_Words, Helpers.Text(i_Box));
			// The text box grows to hold all the text and is never split.
			Assert.True(i_Box.Height > 200);
			ArrayList i_Parts = new ArrayList();
			for (int s = 1; s <= i_Pres.Slides.Count; s++)
			{
				// On the first slide the text box is shape 1, so the table is shape 2 there and
				// shape 1 on the continuation slides.
				Shape i_Table = i_Pres.Slides[s].Shapes[s == 1 ? 2 : 1];
				Assert.True(i_Table.Height <= 200);
				i_Parts.Add(Helpers.Text(i_Table.Table.Rows[1].Cells[1].Shape));
			}
			Assert.True(i_Parts.Count > 2);
			// Joining the parts with single spaces gives back the whole text, so the cell is cut
			// only between words and no word is lost or repeated.
			Assert.Equal(s_Words, string.Join(" ", (string[])i_Parts.ToArray(typeof(string))));

			// A list item that does not fit leaves no bullet behind and goes on with it.
			i_Pres = Helpers.Create(Helpers.NewFolder(), null, "<Shapes><Table Left=\"10\" Top=\"10\" ColumnWidths=\"200\" MaxHeight=\"60\">" +
				"<Row><Cell><HTML>first<BR>second<LI>item</LI></HTML></Cell></Row></Table></Shapes>");
			// The list item moves to the next slide together with its bullet, and the first part
			// ends at "second" with no trailing break.
			Assert.Equal(new string[] { "first\rsecond", "\uF077 item" }, CellTexts(i_Pres).ToArray());
		}

		[Fact]
		public void TemplateErrorsComeToTheCallerWithTheirMessages()
		{
			string s_Dir = Helpers.NewFolder();
			File.WriteAllText(Path.Combine(s_Dir, "logo.png"), "");
			Hashtable i_Repl = new Hashtable();
			i_Repl["Text"] = "x";
			// Each case pairs a template with the start of the expected message: a missing
			// mandatory attribute, an unknown element, an undefined style, an unknown placeholder,
			// a string used as DataSource, a missing picture, zero column widths, a missing
			// design, malformed XML, a wrong root and an empty Root.
			string[,] s_Cases = {
				{ "<Root><Shapes><TextBox Top=\"1\" Width=\"1\" /></Shapes></Root>", "The Attribute 'Left' is mandatory.\nIt must be specified for every TextBox" },
				{ "<Root><Shapes><Circle /></Shapes></Root>", "Invalid XML Shape: Circle" },
				{ "<Root><Styles><A /></Styles><Shapes><Line Style=\"A,B\" /></Shapes></Root>", "Undefined Style: A,B" },
				{ "<Root><Shapes><TextBox>%Nope%</TextBox></Shapes></Root>", "The Key %Nope% is missing in the Replacements Hashtable!" },
				{ "<Root><Shapes><TextBox DataSource=\"Text\" /></Shapes></Root>", "The DataSource 'Text' is missing in the Replacements Hashtable!" },
				{ "<Root><Shapes><Picture Left=\"1\" Top=\"1\" Width=\"1\" Height=\"1\">none.png</Picture></Shapes></Root>", "The picture file does not exist:" },
				{ "<Root><Shapes><Table Left=\"1\" Top=\"1\" ColumnWidths=\"0\" /></Shapes></Root>", "You must specify <Table ColumnWidths=" },
				{ "<Root><Shapes><TextBox Left=\"1\" Top=\"1\" Width=\"1\">%Text%</TextBox></Shapes></Root>", "The file does not exist:" },
				{ "<Root><Shapes>", "Error reading XML file:" },
				{ "<Top />", "The Xml file is invalid (no Root node):" },
				{ "<Root />", "The Xml file is invalid:" } };
			PPPcreator i_Creator = new PPPcreator(s_Dir, false, Helpers.Log);
			for (int c = 0; c < s_Cases.GetLength(0); c++)
			{
				File.WriteAllText(Path.Combine(s_Dir, "t.xml"), s_Cases[c, 0]);
				// Only the case whose message starts with "The file" passes a design, none.pot,
				// which does not exist in the folder.
				string s_Design = s_Cases[c, 1].StartsWith("The file") ? "none.pot" : null;
				// The same creator is used for every case, so each failed insert must leave it
				// able to take the next one.
				Exception e = Assert.ThrowsAny<Exception>(delegate { i_Creator.InsertTemplateSlide(-1, s_Design, "t.xml", i_Repl); });
				Assert.StartsWith(s_Cases[c, 1], e.Message);
			}
			i_Creator.ClosePowerPoint();
		}
	}
}
