// Stand-in for PowerPoint's object model: formats, text and tables. PowerPoint and COM are not on
// this machine; see README.md.
using System;
using System.Text;
using System.Collections;
using System.Globalization;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
	// Base of the objects that hold settings. Each setting is kept as text under its dotted name in
	// a Hashtable, which is also what the presentation file stores. An object reads from the first
	// of its targets and writes to all of them, so that a font set on a range of characters, or a
	// border set on a row, reaches every character or cell.
	public class Settings
	{
		internal ArrayList mi_Targets;
		internal string    ms_Prefix;

		internal Settings(ArrayList i_Targets, string s_Prefix)
		{
			mi_Targets = i_Targets;
			ms_Prefix  = s_Prefix;
		}

		internal Settings(Hashtable i_Values) : this(new ArrayList(new object[] { i_Values }), "")
		{
		}

		internal Hashtable Values
		{
			get { return (Hashtable)mi_Targets[0]; }
		}

		// A setting never given reads as "", 0 or the enum's first value.
		internal T Get<T>(string s_Name)
		{
			string s_Value = (string)Values[ms_Prefix + s_Name];
			if (typeof(T) == typeof(string)) return (T)(object)(s_Value == null ? "" : s_Value);
			if (s_Value == null) return default(T);
			if (typeof(T).IsEnum) return (T)Enum.Parse(typeof(T), s_Value);
			return (T)Convert.ChangeType(s_Value, typeof(T), CultureInfo.InvariantCulture);
		}

		internal void Set(string s_Name, object o_Value)
		{
			foreach (Hashtable i_Target in mi_Targets)
			{
				i_Target[ms_Prefix + s_Name] = Convert.ToString(o_Value, CultureInfo.InvariantCulture);
			}
		}
	}

	// Base of the collections: their Count, and their items by a 1-based index.
	public class Items<T>
	{
		internal ArrayList mi_Items;

		internal Items(ArrayList i_Items)
		{
			mi_Items = i_Items;
		}

		public int Count
		{
			get { return mi_Items.Count; }
		}

		public T this[int s32_Index]
		{
			get { return (T)mi_Items[s32_Index - 1]; }
		}
	}

	public class ColorFormat : Settings
	{
		internal ColorFormat(ArrayList i_Targets, string s_Prefix) : base(i_Targets, s_Prefix) {}

		public int RGB
		{
			get { return Get<int>("RGB"); }
			set { Set("RGB", value); }
		}
	}

	// A line has the fore colour and visibility of a fill, and a dash style and weight.
	public class LineFormat : FillFormat
	{
		internal LineFormat(ArrayList i_Targets, string s_Prefix) : base(i_Targets, s_Prefix) {}

		public MsoLineDashStyle DashStyle
		{
			get { return Get<MsoLineDashStyle>("DashStyle"); }
			set { Set("DashStyle", value); }
		}

		public float Weight
		{
			get { return Get<float>("Weight"); }
			set { Set("Weight", value); }
		}
	}

	public class FillFormat : Settings
	{
		internal FillFormat(ArrayList i_Targets, string s_Prefix) : base(i_Targets, s_Prefix) {}

		public ColorFormat ForeColor
		{
			get { return new ColorFormat(mi_Targets, ms_Prefix + "ForeColor."); }
		}

		public MsoTriState Visible
		{
			get { return Get<MsoTriState>("Visible"); }
			set { Set("Visible", value); }
		}
	}

	public class Font : Settings
	{
		internal Font(ArrayList i_Targets) : base(i_Targets, "") {}

		public string Name
		{
			get { return Get<string>("Name"); }
			set { Set("Name", value); }
		}

		public float Size
		{
			get { return Get<float>("Size"); }
			set { Set("Size", value); }
		}

		public ColorFormat Color
		{
			get { return new ColorFormat(mi_Targets, "Color."); }
		}

		public MsoTriState Bold
		{
			get { return Get<MsoTriState>("Bold"); }
			set { Set("Bold", value); }
		}

		public MsoTriState Italic
		{
			get { return Get<MsoTriState>("Italic"); }
			set { Set("Italic", value); }
		}

		public MsoTriState Underline
		{
			get { return Get<MsoTriState>("Underline"); }
			set { Set("Underline", value); }
		}
	}

	public class TextFrame
	{
		internal StringBuilder ms_Text    = new StringBuilder();
		internal ArrayList     mi_Formats = new ArrayList();	// the font settings of each character
		internal Hashtable     mi_Default = new Hashtable();	// the format of text inserted into an empty frame

		internal TextFrame()
		{
			mi_Default["Name"] = "Arial";
			mi_Default["Size"] = "18";
		}

		public TextRange TextRange
		{
			get { return new TextRange(this, 0, -1); }
		}

		internal void Insert(int s32_Pos, string s_Text, Hashtable i_Format)
		{
			ms_Text.Insert(s32_Pos, s_Text);
			for (int i = 0; i < s_Text.Length; i++)
			{
				mi_Formats.Insert(s32_Pos + i, i_Format.Clone());
			}
		}

		// The height of the text wrapped at f_Width: a character is half its font size wide, a line
		// is 1.2 times its largest font size high, and the frame has margins of 7.2 points to the
		// left and right and 3.6 to the top and bottom.
		internal float Height(float f_Width)
		{
			float f_Height = 7.2f, f_Line = 0, f_X = 0;
			float f_Size = Convert.ToSingle(mi_Default["Size"], CultureInfo.InvariantCulture);
			for (int i = 0; i < ms_Text.Length; i++)
			{
				f_Size = Convert.ToSingle(((Hashtable)mi_Formats[i])["Size"], CultureInfo.InvariantCulture);
				if (f_X > 0 && f_X + f_Size / 2 > f_Width - 14.4f)
				{
					f_Height += 1.2f * f_Line;
					f_Line = f_X = 0;
				}
				f_Line = Math.Max(f_Line, f_Size);
				f_X += f_Size / 2;
				if (ms_Text[i] == '\r')
				{
					f_Height += 1.2f * f_Line;
					f_Line = f_X = 0;
				}
			}
			// An empty last line is as high as the character before it.
			return f_Height + 1.2f * (f_Line > 0 ? f_Line : f_Size);
		}
	}

	public class TextRange
	{
		TextFrame mi_Frame;
		int       ms32_Start;	// 0-based
		int       ms32_Length;	// -1 for the frame's whole text, however it grows

		internal TextRange(TextFrame i_Frame, int s32_Start, int s32_Length)
		{
			mi_Frame    = i_Frame;
			ms32_Start  = s32_Start;
			ms32_Length = s32_Length;
		}

		public int Length
		{
			get { return ms32_Length < 0 ? mi_Frame.ms_Text.Length : ms32_Length; }
		}

		// Text set in place of the range takes the format of its first character.
		public string Text
		{
			get { return mi_Frame.ms_Text.ToString(ms32_Start, Length); }
			set
			{
				Hashtable i_Format = (Hashtable)Targets()[0];
				Delete();
				mi_Frame.Insert(ms32_Start, value, i_Format);
				if (ms32_Length >= 0) ms32_Length = value.Length;
			}
		}

		// The font of the first character; set, it formats every character of the range, or the
		// frame's default when the range is empty.
		public Font Font
		{
			get { return new Font(Targets()); }
		}

		ArrayList Targets()
		{
			if (Length == 0) return new ArrayList(new object[] { mi_Frame.mi_Default });
			return mi_Frame.mi_Formats.GetRange(ms32_Start, Length);
		}

		// The new text takes the format of the character before it, or the frame's default.
		public TextRange InsertAfter(string s_Text)
		{
			int s32_Pos = ms32_Start + Length;
			Hashtable i_Format = (s32_Pos > 0) ? (Hashtable)mi_Frame.mi_Formats[s32_Pos - 1] : mi_Frame.mi_Default;
			mi_Frame.Insert(s32_Pos, s_Text, i_Format);
			return new TextRange(mi_Frame, s32_Pos, s_Text.Length);
		}

		// A fixed span of this range, 1-based, cut to the range.
		public TextRange Characters(int s32_Start, int s32_Length)
		{
			int s32_From = ms32_Start + Math.Min(Math.Max(s32_Start - 1, 0), Length);
			return new TextRange(mi_Frame, s32_From, Math.Max(0, Math.Min(s32_Length, ms32_Start + Length - s32_From)));
		}

		public void Delete()
		{
			int s32_Length = Length;
			mi_Frame.ms_Text.Remove(ms32_Start, s32_Length);
			mi_Frame.mi_Formats.RemoveRange(ms32_Start, s32_Length);
			if (ms32_Length > 0) ms32_Length = 0;
		}
	}

	public class Table
	{
		internal Shape     mi_Shape;
		internal ArrayList mi_Rows    = new ArrayList();
		internal ArrayList mi_Columns = new ArrayList();

		internal Table(Shape i_Shape)
		{
			mi_Shape = i_Shape;
		}

		public Rows Rows
		{
			get { return new Rows(this); }
		}

		public Columns Columns
		{
			get { return new Columns(mi_Columns); }
		}

		internal float Width
		{
			get
			{
				float f_Width = 0;
				foreach (Column i_Column in mi_Columns) f_Width += i_Column.Width;
				return f_Width;
			}
		}

		internal float Height
		{
			get
			{
				float f_Height = 0;
				foreach (Row i_Row in mi_Rows) f_Height += i_Row.Height;
				return f_Height;
			}
		}
	}

	public class Columns : Items<Column>
	{
		internal Columns(ArrayList i_Columns) : base(i_Columns) {}
	}

	public class Column : Settings
	{
		internal Column(Hashtable i_Values) : base(i_Values) {}

		public float Width
		{
			get { return Get<float>("Width"); }
			set { Set("Width", value); }
		}
	}

	public class Rows : Items<Row>
	{
		Table mi_Table;

		internal Rows(Table i_Table) : base(i_Table.mi_Rows)
		{
			mi_Table = i_Table;
		}

		// Inserts a new row with a cell for each column before row s32_BeforeRow.
		public Row Add(int s32_BeforeRow)
		{
			Row i_Row = new Row(mi_Table, new Hashtable());
			foreach (Column i_Column in mi_Table.mi_Columns)
			{
				Cell i_Cell = new Cell(i_Row, new Hashtable(), new Shape(new Hashtable()));
				i_Cell.mi_Shape.mi_TextFrame = new TextFrame();
				i_Cell.Set("Span", 1);
				foreach (PpBorderType e_Border in Enum.GetValues(typeof(PpBorderType)))
				{
					i_Cell.Borders[e_Border].Visible = MsoTriState.msoTrue;
					i_Cell.Borders[e_Border].Weight  = 1;
				}
				i_Row.mi_Cells.Add(i_Cell);
			}
			mi_Table.mi_Rows.Insert(s32_BeforeRow - 1, i_Row);
			return i_Row;
		}
	}

	public class Row : Settings
	{
		internal Table     mi_Table;
		internal ArrayList mi_Cells = new ArrayList();

		internal Row(Table i_Table, Hashtable i_Values) : base(i_Values)
		{
			mi_Table = i_Table;
		}

		// A row is as high as its Height or its tallest cell, whichever is more.
		public float Height
		{
			get
			{
				float f_Height = Get<float>("Height");
				foreach (Cell i_Cell in mi_Cells)
				{
					f_Height = Math.Max(f_Height, i_Cell.mi_Shape.mi_TextFrame.Height(i_Cell.Width));
				}
				return f_Height;
			}
			set { Set("Height", value); }
		}

		public CellRange Cells
		{
			get { return new CellRange(mi_Cells); }
		}

		public void Delete()
		{
			mi_Table.mi_Rows.Remove(this);
		}
	}

	public class CellRange : Items<Cell>
	{
		internal CellRange(ArrayList i_Cells) : base(i_Cells) {}

		// The borders of every cell of the range.
		public Borders Borders
		{
			get
			{
				ArrayList i_Targets = new ArrayList();
				foreach (Cell i_Cell in mi_Items) i_Targets.Add(i_Cell.Values);
				return new Borders(i_Targets);
			}
		}
	}

	public class Cell : Settings
	{
		internal Row   mi_Row;
		internal Shape mi_Shape;

		internal Cell(Row i_Row, Hashtable i_Values, Shape i_Shape) : base(i_Values)
		{
			mi_Row   = i_Row;
			mi_Shape = i_Shape;
			i_Shape.mi_Cell = this;
		}

		public Shape Shape
		{
			get { return mi_Shape; }
		}

		public Borders Borders
		{
			get { return new Borders(mi_Targets); }
		}

		// This cell spans the columns up to i_Other, whose cells it covers.
		public void Merge(Cell i_Other)
		{
			int s32_First = mi_Row.mi_Cells.IndexOf(this);
			int s32_Last  = mi_Row.mi_Cells.IndexOf(i_Other);
			for (int c = s32_First + 1; c <= s32_Last; c++)
			{
				((Cell)mi_Row.mi_Cells[c]).Set("Span", 0);
			}
			Set("Span", s32_Last - s32_First + 1);
		}

		internal float Width
		{
			get
			{
				float f_Width = 0;
				int s32_First = mi_Row.mi_Cells.IndexOf(this);
				for (int c = s32_First; c < s32_First + Get<int>("Span"); c++)
				{
					f_Width += ((Column)mi_Row.mi_Table.mi_Columns[c]).Width;
				}
				return f_Width;
			}
		}
	}

	public class Borders : Settings
	{
		internal Borders(ArrayList i_Targets) : base(i_Targets, "") {}

		public LineFormat this[PpBorderType e_Border]
		{
			get { return new LineFormat(mi_Targets, e_Border + "."); }
		}
	}
}
