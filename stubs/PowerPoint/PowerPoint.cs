// Stand-in for PowerPoint's object model: the application, presentations, slides and shapes. A
// presentation is saved as an XML file of its slides, shapes, text and settings, and only such a
// file opens again. PowerPoint and COM are not on this machine; see README.md.
using System;
using System.Xml;
using System.Collections;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
	public enum PpWindowState { ppWindowNormal, ppWindowMinimized, ppWindowMaximized }

	public enum PpSlideLayout { ppLayoutBlank }

	public enum PpEntryEffect { ppEffectNone, ppEffectFade }

	public enum PpSaveAsFileType { ppSaveAsPresentation }

	public enum PpBorderType { ppBorderTop, ppBorderLeft, ppBorderBottom, ppBorderRight }

	public class Application
	{
		internal ArrayList mi_Presentations = new ArrayList();
		MsoTriState   me_Visible;
		PpWindowState me_WindowState;

		public string Version
		{
			// This stub always reports "16.0", whereas PowerPoint reports the version of the
			// running application.
			get { return "16.0"; }
		}

		public MsoTriState Visible
		{
			get { return me_Visible; }
			set { me_Visible = value; }
		}

		public PpWindowState WindowState
		{
			get { return me_WindowState; }
			set { me_WindowState = value; }
		}

		public Presentations Presentations
		{
			get { return new Presentations(this); }
		}

		/// <summary>
		/// This stub only forgets its presentations, whereas PowerPoint's Quit ends the
		/// application.
		/// </summary>
		public void Quit()
		{
			mi_Presentations.Clear();
		}
	}

	public class ApplicationClass : Application
	{
	}

	public class Presentations
	{
		Application mi_App;

		internal Presentations(Application i_App)
		{
			mi_App = i_App;
		}

		/// <summary>
		/// This stub ignores e_WithWindow and opens no window.
		/// </summary>
		public Presentation Add(MsoTriState e_WithWindow)
		{
			Presentation i_Pres = new Presentation(mi_App);
			mi_App.mi_Presentations.Add(i_Pres);
			return i_Pres;
		}

		/// <summary>
		/// This stub reads only an XML file written by its own SaveAs and ignores all three flags.
		/// A presentation file that PowerPoint wrote ends in the exception below.
		/// </summary>
		public Presentation Open(string s_FileName, MsoTriState e_ReadOnly, MsoTriState e_Untitled, MsoTriState e_WithWindow)
		{
			XmlDocument x_Doc = new XmlDocument();
			x_Doc.PreserveWhitespace = true;
			try
			{
				x_Doc.Load(s_FileName);
			}
			catch (XmlException)
			{
			}
			if (x_Doc.DocumentElement == null || x_Doc.DocumentElement.Name != "Presentation")
			{
				throw new Exception("The file is not a presentation that the PowerPoint stand-in wrote:\n" + s_FileName);
			}

			Presentation i_Pres = Add(e_WithWindow);
			foreach (XmlElement x_Slide in x_Doc.DocumentElement.SelectNodes("Slide"))
			{
				Slide i_Slide = new Slide(ReadValues(x_Slide));
				foreach (XmlElement x_Shape in x_Slide.SelectNodes("Shape"))
				{
					i_Slide.mi_Shapes.mi_Items.Add(ReadShape(x_Shape));
				}
				i_Pres.mi_Slides.Add(i_Slide);
			}
			return i_Pres;
		}

		static Hashtable ReadValues(XmlElement x_Node)
		{
			Hashtable i_Values = new Hashtable();
			foreach (XmlAttribute x_Attrib in x_Node.Attributes) i_Values[x_Attrib.Name] = x_Attrib.Value;
			return i_Values;
		}

		static Shape ReadShape(XmlElement x_Shape)
		{
			Shape i_Shape = new Shape(ReadValues(x_Shape));
			XmlElement x_Text = (XmlElement)x_Shape.SelectSingleNode("Text");
			if (x_Text != null)
			{
				i_Shape.mi_TextFrame = new TextFrame();
				i_Shape.mi_TextFrame.mi_Default = ReadValues(x_Text);
				foreach (XmlElement x_Run in x_Text.SelectNodes("Run"))
				{
					// XML reads every line break as "\n".
					i_Shape.mi_TextFrame.Insert(i_Shape.mi_TextFrame.ms_Text.Length, x_Run.InnerText.Replace('\n', '\r'), ReadValues(x_Run));
				}
			}
			if (i_Shape.Type == MsoShapeType.msoTable)
			{
				Table i_Table = i_Shape.mi_Table = new Table(i_Shape);
				foreach (XmlElement x_Column in x_Shape.SelectNodes("Column"))
				{
					i_Table.mi_Columns.Add(new Column(ReadValues(x_Column)));
				}
				foreach (XmlElement x_Row in x_Shape.SelectNodes("Row"))
				{
					Row i_Row = new Row(i_Table, ReadValues(x_Row));
					foreach (XmlElement x_Cell in x_Row.SelectNodes("Cell"))
					{
						i_Row.mi_Cells.Add(new Cell(i_Row, ReadValues(x_Cell), ReadShape((XmlElement)x_Cell.SelectSingleNode("Shape"))));
					}
					i_Table.mi_Rows.Add(i_Row);
				}
			}
			return i_Shape;
		}
	}

	public class Presentation
	{
		Application        mi_App;
		internal ArrayList mi_Slides = new ArrayList();

		internal Presentation(Application i_App)
		{
			mi_App = i_App;
		}

		public Slides Slides
		{
			get { return new Slides(mi_Slides); }
		}

		/// <summary>
		/// This stub writes its XML whatever e_FileType and e_EmbedTrueTypeFonts ask for, whereas
		/// PowerPoint writes the file format requested.
		/// </summary>
		public void SaveAs(string s_FileName, PpSaveAsFileType e_FileType, MsoTriState e_EmbedTrueTypeFonts)
		{
			XmlDocument x_Doc = new XmlDocument();
			x_Doc.PreserveWhitespace = true;
			XmlElement x_Pres = (XmlElement)x_Doc.AppendChild(x_Doc.CreateElement("Presentation"));
			foreach (Slide i_Slide in mi_Slides)
			{
				XmlElement x_Slide = Append(x_Pres, "Slide", i_Slide.Values);
				foreach (Shape i_Shape in i_Slide.mi_Shapes)
				{
					WriteShape(x_Slide, i_Shape);
				}
			}
			x_Doc.Save(s_FileName);
		}

		public void Close()
		{
			mi_App.mi_Presentations.Remove(this);
		}

		static XmlElement Append(XmlElement x_Parent, string s_Name, Hashtable i_Values)
		{
			XmlElement x_Node = (XmlElement)x_Parent.AppendChild(x_Parent.OwnerDocument.CreateElement(s_Name));
			foreach (string s_Key in SortedKeys(i_Values)) x_Node.SetAttribute(s_Key, (string)i_Values[s_Key]);
			return x_Node;
		}

		static ArrayList SortedKeys(Hashtable i_Values)
		{
			ArrayList i_Keys = new ArrayList(i_Values.Keys);
			i_Keys.Sort();
			return i_Keys;
		}

		static void WriteShape(XmlElement x_Parent, Shape i_Shape)
		{
			XmlElement x_Shape = Append(x_Parent, "Shape", i_Shape.Values);
			TextFrame i_Frame = i_Shape.mi_TextFrame;
			if (i_Frame != null)
			{
				// Each run of characters in one format is a Run element.
				XmlElement x_Text = Append(x_Shape, "Text", i_Frame.mi_Default);
				XmlElement x_Run = null;
				string s_Format = null;
				for (int i = 0; i < i_Frame.ms_Text.Length; i++)
				{
					Hashtable i_Format = (Hashtable)i_Frame.mi_Formats[i];
					string s_Next = "";
					foreach (string s_Key in SortedKeys(i_Format)) s_Next += s_Key + "=" + i_Format[s_Key] + ";";
					if (s_Next != s_Format)
					{
						x_Run = Append(x_Text, "Run", i_Format);
						s_Format = s_Next;
					}
					x_Run.InnerText += i_Frame.ms_Text[i];
				}
			}
			if (i_Shape.mi_Table != null)
			{
				foreach (Column i_Column in i_Shape.mi_Table.mi_Columns)
				{
					Append(x_Shape, "Column", i_Column.Values);
				}
				foreach (Row i_Row in i_Shape.mi_Table.mi_Rows)
				{
					XmlElement x_Row = Append(x_Shape, "Row", i_Row.Values);
					foreach (Cell i_Cell in i_Row.mi_Cells)
					{
						WriteShape(Append(x_Row, "Cell", i_Cell.Values), i_Cell.mi_Shape);
					}
				}
			}
		}
	}

	public class Slides : Items<Slide>
	{
		internal Slides(ArrayList i_Slides) : base(i_Slides) {}

		public Slide Add(int s32_Index, PpSlideLayout e_Layout)
		{
			Slide i_Slide = new Slide(new Hashtable());
			i_Slide.Set("Layout", e_Layout);
			mi_Items.Insert(s32_Index - 1, i_Slide);
			return i_Slide;
		}
	}

	public class Slide : Settings
	{
		internal Shapes mi_Shapes = new Shapes();

		internal Slide(Hashtable i_Values) : base(i_Values) {}

		public Shapes Shapes
		{
			get { return mi_Shapes; }
		}

		public SlideShowTransition SlideShowTransition
		{
			get { return new SlideShowTransition(mi_Targets); }
		}

		// The slide keeps the name of its design file.
		public void ApplyTemplate(string s_FileName)
		{
			// This stub only records the name, whereas PowerPoint loads the design from the file
			// and applies it to the slide.
			Set("Design", s_FileName);
		}
	}

	public class SlideShowTransition : Settings
	{
		internal SlideShowTransition(ArrayList i_Targets) : base(i_Targets, "") {}

		public PpEntryEffect EntryEffect
		{
			get { return Get<PpEntryEffect>("EntryEffect"); }
			set { Set("EntryEffect", value); }
		}
	}

	public class Shapes : Items<Shape>, IEnumerable
	{
		internal Shapes() : base(new ArrayList()) {}

		public IEnumerator GetEnumerator()
		{
			return mi_Items.GetEnumerator();
		}

		public Shape AddTextbox(MsoTextOrientation e_Orientation, float f_Left, float f_Top, float f_Width, float f_Height)
		{
			// This stub ignores e_Orientation.
			Shape i_Shape = Add(MsoShapeType.msoTextBox, f_Left, f_Top, f_Width, f_Height);
			i_Shape.mi_TextFrame = new TextFrame();
			return i_Shape;
		}

		public Shape AddShape(MsoAutoShapeType e_Type, float f_Left, float f_Top, float f_Width, float f_Height)
		{
			Shape i_Shape = Add(MsoShapeType.msoAutoShape, f_Left, f_Top, f_Width, f_Height);
			i_Shape.mi_TextFrame = new TextFrame();
			i_Shape.AutoShapeType      = e_Type;
			i_Shape.Fill.Visible       = MsoTriState.msoTrue;
			i_Shape.Fill.ForeColor.RGB = 0xC47244;
			i_Shape.Line.Visible       = MsoTriState.msoTrue;
			i_Shape.Line.Weight        = 1;
			i_Shape.Line.ForeColor.RGB = 0x7F4F2F;
			return i_Shape;
		}

		// Left and Top are the smaller ends, Width and Height the spans; a line that runs to the
		// left or upwards is flipped.
		public Shape AddLine(float f_BeginX, float f_BeginY, float f_EndX, float f_EndY)
		{
			Shape i_Shape = Add(MsoShapeType.msoLine, Math.Min(f_BeginX, f_EndX), Math.Min(f_BeginY, f_EndY),
								Math.Abs(f_EndX - f_BeginX), Math.Abs(f_EndY - f_BeginY));
			i_Shape.Set("HorizontalFlip", f_EndX < f_BeginX ? MsoTriState.msoTrue : MsoTriState.msoFalse);
			i_Shape.Set("VerticalFlip", f_EndY < f_BeginY ? MsoTriState.msoTrue : MsoTriState.msoFalse);
			i_Shape.Line.Visible = MsoTriState.msoTrue;
			i_Shape.Line.Weight  = 1;
			return i_Shape;
		}

		// The picture keeps the path of its file.
		public Shape AddPicture(string s_FileName, MsoTriState e_LinkToFile, MsoTriState e_SaveWithDocument,
								float f_Left, float f_Top, float f_Width, float f_Height)
		{
			// This stub neither reads nor checks the file, whereas PowerPoint loads the image and
			// fails when the file is missing.
			Shape i_Shape = Add(MsoShapeType.msoPicture, f_Left, f_Top, f_Width, f_Height);
			i_Shape.Set("File", s_FileName);
			return i_Shape;
		}

		// Equal columns, and rows as high as one line of their text.
		public Shape AddTable(int s32_Rows, int s32_Columns, float f_Left, float f_Top, float f_Width, float f_Height)
		{
			Shape i_Shape = Add(MsoShapeType.msoTable, f_Left, f_Top, f_Width, f_Height);
			i_Shape.mi_Table = new Table(i_Shape);
			for (int c = 0; c < s32_Columns; c++)
			{
				Column i_Column = new Column(new Hashtable());
				i_Column.Width = f_Width / s32_Columns;
				i_Shape.mi_Table.mi_Columns.Add(i_Column);
			}
			for (int r = 1; r <= s32_Rows; r++)
			{
				i_Shape.mi_Table.Rows.Add(r);
			}
			return i_Shape;
		}

		Shape Add(MsoShapeType e_Type, float f_Left, float f_Top, float f_Width, float f_Height)
		{
			Shape i_Shape = new Shape(new Hashtable());
			i_Shape.Set("Type", e_Type);
			i_Shape.Name   = e_Type.ToString().Substring(3) + " " + (mi_Items.Count + 1);
			i_Shape.Left   = f_Left;
			i_Shape.Top    = f_Top;
			i_Shape.Width  = f_Width;
			i_Shape.Height = f_Height;
			mi_Items.Add(i_Shape);
			return i_Shape;
		}
	}

	public class Shape : Settings
	{
		internal TextFrame mi_TextFrame;	// null for a line, a picture and a table
		internal Table     mi_Table;		// null unless a table
		internal Cell      mi_Cell;			// the cell that holds this shape, if any

		internal Shape(Hashtable i_Values) : base(i_Values) {}

		public string Name
		{
			get { return Get<string>("Name"); }
			set { Set("Name", value); }
		}

		public MsoShapeType Type
		{
			get { return Get<MsoShapeType>("Type"); }
		}

		public float Left
		{
			get { return Get<float>("Left"); }
			set { Set("Left", value); }
		}

		public float Top
		{
			get { return Get<float>("Top"); }
			set { Set("Top", value); }
		}

		// A cell's shape is as wide as its columns, a table as its columns together.
		public float Width
		{
			get
			{
				if (mi_Cell != null) return mi_Cell.Width;
				if (mi_Table != null) return mi_Table.Width;
				return Get<float>("Width");
			}
			set { Set("Width", value); }
		}

		// A cell's shape is as high as its row, a table as its rows together, and a text box as
		// its text.
		public float Height
		{
			get
			{
				if (mi_Cell != null) return mi_Cell.mi_Row.Height;
				if (mi_Table != null) return mi_Table.Height;
				if (Type == MsoShapeType.msoTextBox) return mi_TextFrame.Height(Width);
				return Get<float>("Height");
			}
			set { Set("Height", value); }
		}

		public MsoTriState HorizontalFlip
		{
			get { return Get<MsoTriState>("HorizontalFlip"); }
		}

		public MsoTriState VerticalFlip
		{
			get { return Get<MsoTriState>("VerticalFlip"); }
		}

		public MsoAutoShapeType AutoShapeType
		{
			get { return Get<MsoAutoShapeType>("AutoShapeType"); }
			set { Set("AutoShapeType", value); }
		}

		public TextFrame TextFrame
		{
			get { return mi_TextFrame; }
		}

		public Table Table
		{
			get { return mi_Table; }
		}

		public LineFormat Line
		{
			get { return new LineFormat(mi_Targets, "Line."); }
		}

		public FillFormat Fill
		{
			get { return new FillFormat(mi_Targets, "Fill."); }
		}
	}
}
