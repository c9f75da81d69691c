/*
 * Checks PPPanalyzer, which reads the slides of a presentation and writes each one as an XML
 * template that PPPcreator can build again. The tests build slides from template strings with
 * Helpers.Create and run the analyzer on the saved out.ppt. They then either reload the written
 * XML and inspect its Styles and Shapes nodes, or feed it to a new PPPcreator and compare both
 * presentations through Describe. An analyzer needs LoadPresentation before AnalyzePresentation or
 * AnalyzeSlide, and ClosePowerPoint afterwards. AnalyzeDefaults runs from a bin folder that sits
 * beside a Resources folder.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using Microsoft.Office.Interop.PowerPoint;
using PowerPointCreator;
using Xunit;

namespace PowerPointCreator.Tests
{
	public class AnalyzerTests
	{
		// The shapes of a presentation as far as a template can set them.
		static string Describe(Presentation i_Pres)
		{
			// One line per shape, prefixed by its 1-based slide number, so two descriptions are
			// equal only if the shapes come in the same order with the same values.
			StringBuilder s_Text = new StringBuilder();
			// PowerPoint collections are 1-based, so the loop runs from 1 to Count inclusive.
			for (int s = 1; s <= i_Pres.Slides.Count; s++)
			{
				foreach (Shape i_Shape in i_Pres.Slides[s].Shapes)
				{
					// Enum values print by name (such as msoTextBox), floats print as plain
					// numbers and RGB prints as a decimal int; the round-trip asserts search for
					// exactly this form.
					s_Text.AppendFormat("{0}: {1} {2} {3} {4} {5} {6} {7} {8} {9} {10} {11} {12}", s, i_Shape.Name, i_Shape.Type, i_Shape.Left, i_Shape.Top,
						i_Shape.Width, i_Shape.Height, i_Shape.AutoShapeType, i_Shape.Fill.Visible, i_Shape.Fill.ForeColor.RGB,
						i_Shape.Line.Visible, i_Shape.Line.Weight, i_Shape.Line.DashStyle);
					// Text and font are added only when TextFrame is not null, and the font values
					// are read from the whole TextRange rather than per character.
					if (i_Shape.TextFrame != null)
					{
						Font i_Font = i_Shape.TextFrame.TextRange.Font;
						s_Text.AppendFormat(" '{0}' {1} {2} {3} {4}", Helpers.Text(i_Shape), i_Font.Name, i_Font.Size, i_Font.Bold, i_Font.Color.RGB);
					}
					// Tables add their column widths first, then every cell's text in quotes, row
					// by row; the Grid table, for example, gives " 100 200 'a' 'b'".
					if (i_Shape.Table != null)
					{
						for (int c = 1; c <= i_Shape.Table.Columns.Count; c++) s_Text.Append(" " + i_Shape.Table.Columns[c].Width);
						for (int r = 1; r <= i_Shape.Table.Rows.Count; r++)
						{
							for (int c = 1; c <= i_Shape.Table.Rows[r].Cells.Count; c++) s_Text.Append(" '" + Helpers.Text(i_Shape.Table.Rows[r].Cells[c].Shape) + "'");
						}
					}
					s_Text.AppendLine();
				}
			}
			return s_Text.ToString();
		}

		/// <summary>
		/// Builds slides from s_Shapes but analyzes only slide index 0 (zero-based, unlike the COM
		/// collections) into slide.xml, then returns that file loaded for XPath checks.
		/// </summary>
		static XmlDocument Analyze(string s_Dir, params string[] s_Shapes)
		{
			Helpers.Create(s_Dir, null, s_Shapes);
			PPPanalyzer i_Analyzer = new PPPanalyzer(Helpers.Log);
			i_Analyzer.LoadPresentation(Path.Combine(s_Dir, "out.ppt"));
			i_Analyzer.AnalyzeSlide(0, Path.Combine(s_Dir, "slide.xml"));
			// AnalyzeSlide has already written slide.xml, so the analyzer is closed before the
			// file is read from disk.
			i_Analyzer.ClosePowerPoint();
			XmlDocument x_Doc = new XmlDocument();
			x_Doc.Load(Path.Combine(s_Dir, "slide.xml"));
			return x_Doc;
		}

		[Fact]
		public void AnalyzesEachSlideIntoATemplateThatCreatesTheSameSlideAgain()
		{
			string s_Dir = Helpers.NewFolder();
			// The first slide holds an HTML text box, a green oval and a line that takes its
			// weight from the Thick style; the second slide holds a two-column table.
			Presentation i_Pres = Helpers.Create(s_Dir, null,
				"<Styles><Thick Line.Weight=\"3\" /></Styles><Shapes>" +
				"<TextBox Name=\"Head\" Left=\"10\" Top=\"10\" Width=\"300\" TextFrame.TextRange.Font.Size=\"28\"><HTML><B>Hello</B> world</HTML></TextBox>" +
				"<AutoShape Name=\"Box\" Left=\"10\" Top=\"100\" Width=\"120\" Height=\"60\" AutoShapeType=\"msoShapeOval\" Fill.ForeColor.RGB=\"#00FF00\">In</AutoShape>" +
				"<Line Name=\"Rule\" BeginX=\"10\" BeginY=\"200\" EndX=\"300\" EndY=\"250\" Style=\"Thick\" /></Shapes>",
				"<Shapes><Table Name=\"Grid\" Left=\"10\" Top=\"10\" ColumnWidths=\"100,200\"><Row><Cell>a</Cell><Cell>b</Cell></Row></Table></Shapes>");

			PPPanalyzer i_Analyzer = new PPPanalyzer(Helpers.Log);
			i_Analyzer.LoadPresentation(Path.Combine(s_Dir, "out.ppt"));
			// One file is written per slide, named after the presentation with a two-digit
			// zero-based slide number: out.ppt gives out_Slide00.xml and out_Slide01.xml.
			i_Analyzer.AnalyzePresentation(Path.Combine(s_Dir, "analyzed"));
			i_Analyzer.ClosePowerPoint();
			string[] s_Files = Directory.GetFiles(Path.Combine(s_Dir, "analyzed"));
			// GetFiles gives no guaranteed order, so the names are sorted before they are
			// compared.
			Array.Sort(s_Files);
			Assert.Equal(new string[] { "out_Slide00.xml", "out_Slide01.xml" }, Array.ConvertAll(s_Files, new Converter<string, string>(Path.GetFileName)));

			// Template names are resolved against the creator's folder, so the analyzed files are
			// passed by name only.
			PPPcreator i_Creator = new PPPcreator(Path.Combine(s_Dir, "analyzed"), false, Helpers.Log);
			// -1 appends the slide at the end; the replacements are null because the analyzed
			// templates contain no placeholders.
			i_Creator.InsertTemplateSlide(-1, null, "out_Slide00.xml", null);
			i_Creator.InsertTemplateSlide(-1, null, "out_Slide01.xml", null);
			i_Creator.SavePresentation(Path.Combine(s_Dir, "again.ppt"));
			i_Creator.ClosePowerPoint();

			// The Line shows how PowerPoint stores the ends it was given: (10,200) to (300,250)
			// becomes Left 10, Top 200, Width 290, Height 50, and weight 3 comes from the Thick
			// style.
			string s_Original = Describe(i_Pres);
			Assert.Contains("Head msoTextBox 10 10 300", s_Original);
			Assert.Contains("'Hello world' Arial 28 msoTrue 0", s_Original);
			Assert.Contains("Rule msoLine 10 200 290 50 msoShapeRectangle msoFalse 0 msoTrue 3", s_Original);
			Assert.Contains("100 200 'a' 'b'", s_Original);
			// Comparing the full descriptions is the round-trip check: the recreated presentation
			// must match shape by shape, including names, positions, fills and cell texts.
			Assert.Equal(s_Original, Describe(Helpers.Open(Path.Combine(s_Dir, "again.ppt"))));
		}

		[Fact]
		public void KeepsOnlySettingsThatDifferFromTheDefaults_AndSharesCommonOnesInAStyle()
		{
			string s_Font = "TextFrame.TextRange.Font.";
			string s_Shared = " Left=\"10\" Width=\"300\" " + s_Font + "Italic=\"msoTrue\" " + s_Font + "Underline=\"msoTrue\" ";
			// All three text boxes share Left, Width, Italic and Underline; only the first two set
			// a font size, and each a different one.
			XmlDocument x_Doc = Analyze(Helpers.NewFolder(), "<Shapes>" +
				"<TextBox Top=\"10\"" + s_Shared + s_Font + "Size=\"28\">one</TextBox>" +
				"<TextBox Top=\"60\"" + s_Shared + s_Font + "Size=\"20\">two</TextBox>" +
				"<TextBox Top=\"110\"" + s_Shared + ">three</TextBox></Shapes>");

			// Values that all boxes of a kind share go into a common style, with attribute names
			// prefixed by "Shape."; besides italic and underline it also holds Bold as msoFalse.
			XmlElement x_Common = (XmlElement)x_Doc.SelectSingleNode("Root/Styles/TextBox_Common_AA");
			Assert.Equal("msoTrue", x_Common.GetAttribute("Shape." + s_Font + "Italic"));
			Assert.Equal("msoTrue", x_Common.GetAttribute("Shape." + s_Font + "Underline"));
			Assert.Equal("msoFalse", x_Common.GetAttribute("Shape." + s_Font + "Bold"));
			// Each box's remaining settings get a style of their own, indexed AA, AB and so on;
			// the third box has nothing of its own, so no TextBox_AC exists.
			Assert.Equal("28", ((XmlElement)x_Doc.SelectSingleNode("Root/Styles/TextBox_AA")).GetAttribute("Shape." + s_Font + "Size"));
			Assert.Equal("20", ((XmlElement)x_Doc.SelectSingleNode("Root/Styles/TextBox_AB")).GetAttribute("Shape." + s_Font + "Size"));
			Assert.Null(x_Doc.SelectSingleNode("Root/Styles/TextBox_AC"));
			// No attribute anywhere names Font.Name, because the boxes use the default font name,
			// so it is left out.
			Assert.Null(x_Doc.SelectSingleNode("//@*[contains(name(), 'Font.Name')]"));
			XmlNodeList x_Boxes = x_Doc.SelectNodes("Root/Shapes/TextBox");
			// A Style value lists the common style first and then the box's own style,
			// comma-separated; later styles override earlier ones.
			Assert.Equal("TextBox_Common_AA,TextBox_AA", x_Boxes[0].Attributes["Style"].Value);
			Assert.Equal("TextBox_Common_AA", x_Boxes[2].Attributes["Style"].Value);
			// The text stays as element content and is not written as an attribute.
			Assert.Equal("three", x_Boxes[2].InnerText);
		}

		[Fact]
		public void WritesALineByItsEndsAndATableByItsColumnsRowsAndCells()
		{
			XmlDocument x_Doc = Analyze(Helpers.NewFolder(), "<Shapes><Line BeginX=\"300\" BeginY=\"200\" EndX=\"10\" EndY=\"250\" />" +
				"<Table Left=\"10\" Top=\"300\" ColumnWidths=\"100,200\"><Row><Cell>a</Cell><Cell>b</Cell></Row><Row><Cell>c</Cell><Cell /></Row></Table></Shapes>");

			// The Line element keeps the ends as given, 300,200 to 10,250, not PowerPoint's box
			// form; a line with only default settings gets no Style.
			XmlElement x_Line = (XmlElement)x_Doc.SelectSingleNode("Root/Shapes/Line");
			Assert.Equal(new string[] { "300", "200", "10", "250" }, new string[] { x_Line.GetAttribute("BeginX"),
				x_Line.GetAttribute("BeginY"), x_Line.GetAttribute("EndX"), x_Line.GetAttribute("EndY") });
			Assert.False(x_Line.HasAttribute("Style"));
			XmlElement x_Table = (XmlElement)x_Doc.SelectSingleNode("Root/Shapes/Table");
			Assert.Equal("100,200", x_Table.GetAttribute("ColumnWidths"));
			Assert.Equal(2, x_Table.SelectNodes("Row").Count);
			// Cells are read in document order across rows; the empty fourth cell still appears as
			// a Cell with empty text.
			Assert.Equal(new string[] { "a", "b", "c", "" }, Array.ConvertAll(new XmlNode[] { x_Table.SelectNodes("Row/Cell")[0],
				x_Table.SelectNodes("Row/Cell")[1], x_Table.SelectNodes("Row/Cell")[2], x_Table.SelectNodes("Row/Cell")[3] },
				new Converter<XmlNode, string>(delegate(XmlNode x_Cell) { return x_Cell.InnerText; })));
		}

		[Fact]
		public void RefusesToAnalyzeBeforeLoading_ASlideOutOfRange_AndAFileThatIsNoPresentation()
		{
			string s_Dir = Helpers.NewFolder();
			PPPanalyzer i_Analyzer = new PPPanalyzer(Helpers.Log);
			// Both analysis methods check first that a presentation is loaded and throw this
			// message otherwise.
			Assert.Equal("You must call LoadPresentation() before!", Assert.ThrowsAny<Exception>(delegate { i_Analyzer.AnalyzePresentation(s_Dir); }).Message);
			Assert.Equal("You must call LoadPresentation() before!", Assert.ThrowsAny<Exception>(delegate { i_Analyzer.AnalyzeSlide(0, "x.xml"); }).Message);

			Helpers.Create(s_Dir, null, "<Shapes />");
			i_Analyzer.LoadPresentation(Path.Combine(s_Dir, "out.ppt"));
			// Slide indexes are zero-based: a one-slide presentation accepts only 0, so both 1 and
			// -1 are out of range.
			Assert.Equal("Invalid Slide Index!", Assert.ThrowsAny<Exception>(delegate { i_Analyzer.AnalyzeSlide(1, "x.xml"); }).Message);
			Assert.Equal("Invalid Slide Index!", Assert.ThrowsAny<Exception>(delegate { i_Analyzer.AnalyzeSlide(-1, "x.xml"); }).Message);

			// A plain text file with a .ppt name makes LoadPresentation fail; only the start of
			// the message is fixed.
			File.WriteAllText(Path.Combine(s_Dir, "text.ppt"), "no presentation");
			Assert.StartsWith("The file is not a presentation", Assert.ThrowsAny<Exception>(delegate { i_Analyzer.LoadPresentation(Path.Combine(s_Dir, "text.ppt")); }).Message);
		}

		[Fact]
		public void AnalyzeDefaultsWritesTheShippedDefaultShapesFromItsPresentation()
		{
			string s_Dir = Helpers.NewFolder();
			// AnalyzeDefaults runs with the current directory set to bin; it reads
			// DefaultShapes.ppt from the sibling Resources folder and writes DefaultShapes.xml
			// there.
			Directory.CreateDirectory(Path.Combine(s_Dir, "bin"));
			Directory.CreateDirectory(Path.Combine(s_Dir, "Resources"));
			File.Copy("DefaultShapes.ppt", Path.Combine(s_Dir, "Resources/DefaultShapes.ppt"));
			string s_Current = Directory.GetCurrentDirectory();
			// The current directory is process-wide, so it is restored in finally even if analysis
			// throws; otherwise later tests would resolve relative paths from the wrong folder.
			Directory.SetCurrentDirectory(Path.Combine(s_Dir, "bin"));
			try
			{
				new PPPanalyzer(Helpers.Log).AnalyzeDefaults();
			}
			finally
			{
				Directory.SetCurrentDirectory(s_Current);
			}
			string s_Written = File.ReadAllText(Path.Combine(s_Dir, "Resources/DefaultShapes.xml"));
			Assert.Contains("<Cell Borders.ppBorderBottom.DashStyle=\"msoLineSolid\"", s_Written);
			// The written file must match the embedded resource of the same name exactly, which
			// keeps the shipped XML in step with the shipped presentation.
			Assert.Equal(Functions.ReadStringResource("PowerPointCreator.Resources.DefaultShapes.xml"), s_Written);
		}
	}
}
