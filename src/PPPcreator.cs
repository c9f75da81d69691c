/*
 * Builds PowerPoint presentations through COM automation by filling slides from XML templates. The
 * constructor replaces any running PowerPoint with a fresh instance and collects every interface
 * type from the PowerPoint and Office interop assemblies. InsertTemplateSlide reads a template,
 * applies text replacements and hands each shape node to InsertShape; a table that does not fit
 * sets a shared continuation flag, so the same template is repeated on further slides. Written XML
 * nodes are removed as they go, so the XML tree always holds only what is still to be placed, and
 * a retry resumes at the first unwritten row, cell or word. Attributes not used for geometry are
 * applied by reflection through SetProperties, SetPropertyList, GetProperty and SetProperty. Calls
 * run in this order: constructor, optional LoadPresentation, any number of InsertTemplateSlide,
 * SavePresentation, ClosePowerPoint.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Office.Interop.PowerPoint;
using Microsoft.Office.Core;
using Slide = Microsoft.Office.Interop.PowerPoint.Slide;
using Application = Microsoft.Office.Interop.PowerPoint.Application;

namespace PowerPointCreator
{
	public class PPPcreator
	{
		/// <summary>
		/// Automation instance created in the constructor; every other method depends on it.
		/// </summary>
		private Application			mi_App;
		/// <summary>
		/// Target presentation, set by LoadPresentation or created on the first
		/// InsertTemplateSlide; it is null until then.
		/// </summary>
		private Presentation		mi_Pres;
		/// <summary>
		/// Folder for XML, template and picture files; names are appended to it directly, so it
		/// must end with a separator.
		/// </summary>
		private string				ms_TemplatePath;
		private LogView				mi_LogView;
		/// <summary>
		/// Interface types probed in order by GetTypeOfComObject, PowerPoint types before Office
		/// types.
		/// </summary>
		private ArrayList			mi_Interfaces = new ArrayList();
		/// <summary>
		/// Passed as the WithWindow argument when presentations are opened or added.
		/// </summary>
		private MsoTriState			mb_WithWindow;

		/// <summary>
		/// Slide size in points, 720 by 540 being a 4:3 slide; DOCUMENT_HEIGHT is the default
		/// bottom limit for tables and both sizes bound the helper grid.
		/// </summary>
		const int					DOCUMENT_WIDTH  = 720;
		const int					DOCUMENT_HEIGHT = 540;

		#region Constructor / Destructor
		public PPPcreator(string s_TemplatePath, bool b_ShowWithWindow, LogView i_LogView)
		{
			mi_LogView = i_LogView;

			// Ends any running PowerPoint first, so the new automation object does not share a
			// leftover process.
			KillPowerPoint(mi_LogView);

			// A null path falls back to the Templates folder under the current directory.
			if (s_TemplatePath == null) s_TemplatePath = Directory.GetCurrentDirectory() + @"\Templates\";
			ms_TemplatePath = Functions.TerminatePath(s_TemplatePath);

			mb_WithWindow = (b_ShowWithWindow ? MsoTriState.msoTrue : MsoTriState.msoFalse);

			mi_LogView.Write(LogView.eType.Info, "Creating PowerPoint Application...");
			try {
				mi_App = new ApplicationClass();
			} catch {
				throw new Exception("You must install Office 2007 or higher!");
			}
			// The version string is compared as a number, so "12.0" passes and "11.0" is rejected.
			if (Functions.ToFloat(mi_App.Version) < 12.0) {
				throw new Exception("You must use Office 2007 or higher!");
			}

			// The application is always made visible; without a window it is only minimized.
			mi_App.Visible = MsoTriState.msoTrue;
			if (b_ShowWithWindow) mi_App.WindowState = PpWindowState.ppWindowMaximized;
			else mi_App.WindowState = PpWindowState.ppWindowMinimized;
			mi_LogView.Write(LogView.eType.Trace, "PowerPoint Application successfully created");

			Assembly ppAssembly  = Assembly.GetAssembly(typeof(Presentation));
			Assembly offAssembly = Assembly.GetAssembly(typeof(CommandBarsClass));

			ArrayList allTypes = new ArrayList();
			allTypes.AddRange(ppAssembly.GetTypes());
			allTypes.AddRange(offAssembly.GetTypes());

			// Only interfaces are kept, since GetTypeOfComObject asks the COM object for each one
			// by GUID.
			foreach(Type t_Type in allTypes) {
				if (t_Type.IsInterface) mi_Interfaces.Add(t_Type);
			}
		}

		public void LoadPresentation(string s_FileName)
		{
			mi_LogView.Write(LogView.eType.Trace, "LoadPresentation(" + s_FileName + ")");
			// Opens read-write, not untitled, with or without a window as chosen in the
			// constructor.
			mi_Pres = mi_App.Presentations.Open(s_FileName, MsoTriState.msoFalse, MsoTriState.msoFalse, mb_WithWindow);
		}

		public int SlideCount {
			// Reports 0 before any presentation is loaded or created, rather than failing on the
			// null field.
			get { if (mi_Pres == null) return 0; else return mi_Pres.Slides.Count; }
		}

		public void SavePresentation(string s_File)
		{
			mi_LogView.Write(LogView.eType.Info, "SavePresentation(" + s_File + ")");
			// Deletion errors are ignored because File.Exists decides; while the file is still
			// there, OK retries and Cancel throws.
			for(;;) {
				try { File.Delete(s_File); }
				catch {}
				if (File.Exists(s_File)) {
					if (System.Windows.Forms.DialogResult.OK != MessageBox.Show(
						"Please close the file:\n" + s_File, "Error", MessageBoxButtons.OKCancel)) {
						throw new Exception("Could not delete file: " + s_File);
					}
				} else break;
			}
			// Saves as a normal presentation without embedding TrueType fonts.
			mi_Pres.SaveAs(s_File, PpSaveAsFileType.ppSaveAsPresentation, MsoTriState.msoFalse);
		}

		public void ClosePowerPoint()
		{
			mi_LogView.Write(LogView.eType.Trace, "ClosePowerPoint()");
			// Each step has its own try, so a null presentation or an already closed application
			// still leads to the final process kill.
			try { mi_Pres.Close(); } catch {}
			try { mi_App.Quit(); } catch {}
			KillPowerPoint(mi_LogView);
		}

		public static void KillPowerPoint(LogView i_LogView)
		{
			Functions.KillApplication("PowerPnt.exe", i_LogView);
		}

		/// <summary>
		/// Opens the file with its associated program, separately from the automation instance.
		/// </summary>
		public void RunPresentation(string s_PPS_File)
		{
			mi_LogView.Write(LogView.eType.Trace, "RunPresentation(" + s_PPS_File + ")");
			Functions.ExecuteFile(s_PPS_File, ProcessWindowStyle.Maximized);
		}
		#endregion

		#region Slide and shape handling
		//returns the number inserted slides
		public int InsertTemplateSlide(int s32_InsertPos, string s_PotTemplate, string s_XmlTemplate, Hashtable i_Replacements)
		{
			mi_LogView.Write(LogView.eType.Trace, "---------------------------------------------------");
			mi_LogView.Write(LogView.eType.Success, "InsertTemplateSlide(" + s_XmlTemplate + ")");
			// Without a loaded presentation a new empty one is started here.
			if (mi_Pres == null) mi_Pres = mi_App.Presentations.Add(mb_WithWindow);

			// Only the file name is kept, so templates are always read from the template folder.
			string s_XmlFile = ms_TemplatePath + Path.GetFileName(s_XmlTemplate);

			XML    x_Doc       = new XML(s_XmlFile);
			Hashtable xmlStyles = Functions.ReadXmlStyles(x_Doc.Root);
			XmlNode x_Shapes   = XML.FindSubNode(x_Doc.Root, "Shapes");
			// A template without a Shapes node is rejected before any slide is added.
			if (x_Shapes == null) throw new Exception("The Xml file is invalid:\n" + s_XmlFile);

			Functions.ReplaceInXmlNode(x_Shapes, i_Replacements);

			// A negative position appends after the last slide.
			if (s32_InsertPos < 0) s32_InsertPos = mi_Pres.Slides.Count;
			int n_TemplateSlideNo = 0;
			Boolean b_TableContinued = false;
			do // repeat slide if text did not fit in one page
			{
				++n_TemplateSlideNo;
				// Slides go after the insert position in turn: position 3 with a table spread over
				// two slides gives slides 4 and 5, and the return value is 2.
				mi_Pres.Slides.Add(s32_InsertPos + n_TemplateSlideNo, PpSlideLayout.ppLayoutBlank);
				Slide i_Slide = mi_Pres.Slides[s32_InsertPos + n_TemplateSlideNo];
				if (s_PotTemplate != null && s_PotTemplate.Length > 0) {
					string s_PotFile = ms_TemplatePath + Path.GetFileName(s_PotTemplate);
					if (!File.Exists(s_PotFile)) throw new Exception("The file does not exist:\n" + s_PotFile);
					i_Slide.ApplyTemplate(s_PotFile);
				}
				i_Slide.SlideShowTransition.EntryEffect = PpEntryEffect.ppEffectFade;

				// Shapes are taken from the front and removed only once fully written; a continued
				// table stays first, so the next slide starts with its remaining rows while
				// earlier shapes are not repeated.
				while (x_Shapes.ChildNodes.Count > 0) {
					XmlNode x_Shape = x_Shapes.ChildNodes[0];
					InsertShape(i_Slide, x_Shape, xmlStyles, ref b_TableContinued);
					if (b_TableContinued) break;
					x_Shapes.RemoveChild(x_Shape);
				}
			} while (b_TableContinued);

			return n_TemplateSlideNo;
		}
		#endregion

		#region Shape and table insert functions

		private void InsertShape(Slide i_Slide, XmlNode x_Shape, Hashtable i_AllStyles, ref Boolean b_TableContinued)
		{
			// Attributes come from the node merged with the template styles; the values read below
			// are taken out of this table, and whatever is left is passed to SetProperties.
			Hashtable atts = Functions.GetMergedXmlAttributes(x_Shape, i_AllStyles);
			string s_Name  = Functions.GetRemoveAttribStr(x_Shape.Name, atts, "Name", "");
			mi_LogView.Write(LogView.eType.Trace, "---------------------------------------------------");
			mi_LogView.Write(LogView.eType.Success, "InsertShape(" + x_Shape.Name + " '" + s_Name + "')");
			Microsoft.Office.Interop.PowerPoint.Shape i_Shape = null;
			// Node names are matched case-insensitively.
			switch(x_Shape.Name.ToUpper()) {
				case "TEXTBOX": {
					int left   = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "Left",   null);
					int top    = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "Top",    null);
					int width  = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "Width",  null);
					// Height defaults to 1, unlike the other textbox values.
					int height = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "Height", 1);
					i_Shape = i_Slide.Shapes.AddTextbox(MsoTextOrientation.msoTextOrientationHorizontal, left, top, width, height);
					SetProperties(i_Shape, typeof(Microsoft.Office.Interop.PowerPoint.Shape), atts, "Textbox '" + s_Name + "'");
					WriteFormattedText(x_Shape, i_Shape, 0);
				} break;

				case "TABLE": {
					int left = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "Left", null);
					int top  = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "Top",  null);
					// ColumnWidths is a comma-separated list of point widths; its sum gives the
					// table width.
					string[] colWidthTexts = Functions.GetRemoveAttribStr(x_Shape.Name, atts, "ColumnWidths", null).Split(',');
					ArrayList colWidths = new ArrayList();
					float requiredWidth = 0;
					foreach(string c_ColWidth in colWidthTexts) {
						float f = Functions.ToFloat(c_ColWidth);
						colWidths.Add(f);
						requiredWidth += f;
					}
					if (requiredWidth == 0) throw new Exception("You must specify <Table ColumnWidths=\"150,330,215\">");
					// The table starts with one row, which only serves as a placeholder: new rows
					// are inserted above it and it is deleted at the end.
					i_Shape = i_Slide.Shapes.AddTable(1, colWidths.Count, left, top, requiredWidth, 1);
					for(int col=0; col<colWidths.Count; ++col) {
						i_Shape.Table.Columns[col + 1].Width = (float)colWidths[col];
					}

					//height greater than "maxHeight" corresponds to table is too long; without it, the room below the table
					int maxHeight = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "MaxHeight", DOCUMENT_HEIGHT - top);
					// The continuation flag is passed through, so InsertTemplateSlide can see that
					// rows are left over.
					InsertTableRows(i_Shape, x_Shape, i_AllStyles, maxHeight, ref b_TableContinued, "Table '" + s_Name + "'");
				} break;

				case "PICTURE": {
					int left   = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "Left",   null);
					int top    = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "Top",    null);
					int width  = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "Width",  null);
					int height = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "Height", null);
					// The image file name comes from the element text, else from the
					// AlternativeText attribute, relative to the template folder.
					string value = x_Shape.InnerText;
					if (value.Length == 0) {
						value = Functions.GetRemoveAttribStr(null, atts, "AlternativeText", null);
					}
					if (value.Length == 0) throw new Exception(
						"Every <Picture> shape must specify an image file in the Template folder!");
					value = ms_TemplatePath + value;
					if (!File.Exists(value)) throw new Exception("The picture file does not exist:\n" + value);
					// The picture is embedded in the presentation, not linked to the file.
					i_Shape = i_Slide.Shapes.AddPicture(value, MsoTriState.msoFalse, MsoTriState.msoTrue, left, top, width, height);
				} break;

				case "LINE": {
					int beginX = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "BeginX", null);
					int beginY = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "BeginY", null);
					int endX   = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "EndX", null);
					int endY   = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "EndY", null);
					i_Shape = i_Slide.Shapes.AddLine(beginX, beginY, endX, endY);
					SetProperties(i_Shape, typeof(Microsoft.Office.Interop.PowerPoint.Shape), atts, "Line '" + s_Name + "'");
				} break;

				case "AUTOSHAPE": {
					int left   = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "Left",   null);
					int top    = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "Top",    null);
					int width  = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "Width",  null);
					int height = Functions.GetRemoveAttribInt(x_Shape.Name, atts, "Height", null);
					string asType = Functions.GetRemoveAttribStr(x_Shape.Name, atts, "AutoShapeType", null);
					// The type name is parsed case-insensitively against MsoAutoShapeType member
					// names, so "msoshaperectangle" is accepted.
					MsoAutoShapeType type = (MsoAutoShapeType) Enum.Parse(typeof(MsoAutoShapeType), asType, true);
					i_Shape = i_Slide.Shapes.AddShape(type, left, top, width, height);
					WriteFormattedText(x_Shape, i_Shape, 0);
					SetProperties(i_Shape, typeof(Microsoft.Office.Interop.PowerPoint.Shape), atts, "Autoshape '" + s_Name + "'");
				} break;
				default: throw new Exception("Invalid XML Shape: " + x_Shape.Name);
			}
			// An empty name keeps the name PowerPoint gave the shape.
			if (s_Name.Length > 0) i_Shape.Name = s_Name;
		}

		private void InsertTableRows(Microsoft.Office.Interop.PowerPoint.Shape   i_TableShape, XmlNode x_Table,
									 Hashtable i_AllStyles, float f_MaxTableHeight, ref Boolean b_TableContinued,
									 string s_TableName)
		{
			mi_LogView.Write(LogView.eType.Trace, "InsertTableRows(" + s_TableName + ")");
			Microsoft.Office.Interop.PowerPoint.Table i_Table = i_TableShape.Table;
			// The placeholder row is counted in the shape height but deleted at the end, so its
			// height is added to the limit; with top 100 the default 440 becomes 460 for a 20 high
			// placeholder.
			f_MaxTableHeight += i_Table.Rows[1].Height;

			int n_RowNo = 0;
			// Rows are consumed from the front; a row stays in the XML until all its cells are
			// fully written.
			while(x_Table.ChildNodes.Count > 0) {
				XmlNode x_Row = x_Table.ChildNodes[0];
				if (x_Row.Name != "Row") throw new Exception("Invalid XML node in table : " + x_Row.Name);
				Hashtable atts = Functions.GetMergedXmlAttributes(x_Row, i_AllStyles);
				int rowHeight  = Functions.GetRemoveAttribInt(null, atts, "Height", 1);

				// A row is added only while the table shape plus this row stays within the limit;
				// MaxHeight 400 and first row 20 give a limit of 420, so with the shape at 380 a
				// 30 high row (380+30=410) fits and a 50 high row (430) triggers continuation on a
				// new slide. The first row of a slide is always added, since a row that does not fit
				// an empty table fits on no slide.
				if (n_RowNo > 0 && f_MaxTableHeight - i_TableShape.Height - rowHeight < 0) { b_TableContinued = true; break; }
				mi_LogView.Write(LogView.eType.Trace, "Insert new Table Row " + n_RowNo);
				++n_RowNo;

				// Inserting before the last row keeps the placeholder at the bottom.
				Microsoft.Office.Interop.PowerPoint.Row newRow = i_Table.Rows.Add(i_Table.Rows.Count);
				newRow.Height = rowHeight;
				// Such a first row that is higher than the limit is written in full.
				bool b_TooHigh = (n_RowNo == 1 && f_MaxTableHeight - i_TableShape.Height < 0);
				// A set flag on entry means this is the first row on a continuation slide, so its
				// top border is dashed.
				if (b_TableContinued) newRow.Cells.Borders[PpBorderType.ppBorderTop].DashStyle = MsoLineDashStyle.msoLineDash;
				b_TableContinued = false;

				int col = 1;
				foreach(XmlNode x_Cell in x_Row.ChildNodes) {
					mi_LogView.Write(LogView.eType.Trace, "Insert new Table Cell " + col);
					if (x_Cell.Name != "Cell") throw new Exception("Invalid XML node '" + x_Cell.Name + "' in table row " + n_RowNo);
					Hashtable cellAtts = Functions.GetMergedXmlAttributes(x_Cell, i_AllStyles);
					int colSpan = Functions.GetRemoveAttribInt(null, cellAtts, "ColSpan", 1);
					// With 3 columns, a cell at column 2 may span 2 (2+2 is 4, not above 4) but
					// not 3.
					if (col + colSpan > i_Table.Columns.Count + 1) throw new Exception("Too many cells or invalid ColSpan specified in table row " + n_RowNo);

					Microsoft.Office.Interop.PowerPoint.Cell i_TableCell = newRow.Cells[col];
					col += colSpan;
					// The first cell is merged with the last cell of its span: column 1 with
					// ColSpan 3 merges cells 1 and 3.
					if (colSpan > 1) i_TableCell.Merge(newRow.Cells[col - 1]);

					string s_Name = string.Format("Table '{0}' Cell [{1}, {2}]", s_TableName, n_RowNo, col);
					SetProperties(i_TableCell, typeof(Microsoft.Office.Interop.PowerPoint.Cell), cellAtts, s_Name);
					// A cell may grow by the room left in the table: limit 420, shape 380 and cell
					// 30 give 70; a too-high first row gets 0, which writes its text without any
					// limit.
					float f_MaxCellHeight = b_TooHigh ? 0 : f_MaxTableHeight - i_TableShape.Height + i_TableCell.Shape.Height;
					// An overflowing cell marks the row as continued, but the remaining cells of
					// the row are still written.
					if (!WriteFormattedText(x_Cell, i_TableCell.Shape, f_MaxCellHeight)) b_TableContinued = true;
				}
				// The row node is kept, so the next slide repeats it with only the text that did
				// not fit.
				if (b_TableContinued) break;
				x_Table.RemoveChild(x_Row);
			}
			// Removes the placeholder row created with the table.
			i_Table.Rows[i_Table.Rows.Count].Delete();
			// A continued table gets a dashed bottom border on its last written row.
			if (b_TableContinued) i_Table.Rows[i_Table.Rows.Count].Cells.Borders[PpBorderType.ppBorderBottom].DashStyle = MsoLineDashStyle.msoLineDash;
		}
		#endregion

		#region Formated text functions
		// returns false if text does not fit in text shape box
		private bool WriteFormattedText(XmlNode x_Node, Microsoft.Office.Interop.PowerPoint.Shape i_TxtBox, float f_MaxHeight)
		{
			// The stack holds the current text formats; the base entry is tied to the target shape
			// and is trimmed once all text is written.
			Stack  i_CurDisplay = new Stack();
			TxtRangeFormat i_Wr = new TxtRangeFormat(i_TxtBox);
			i_CurDisplay.Push(i_Wr);
			bool result = WriteFormattedText(x_Node, f_MaxHeight, i_CurDisplay);
			i_Wr.TrimText();
			return result;
		}

		// returns false if text does not fit in text shape box
		private bool WriteFormattedText(XmlNode x_Node, float f_MaxHeight, Stack i_CurDisplay)
		{
			// Builds a one-line preview of at most 40 characters for the log only.
			string s_Text = x_Node.InnerText.Replace("\r\n", "\\r").Replace("\n", "\r").Replace("\t", "");
			if (s_Text.Length > 40) s_Text = s_Text.Substring(0, 40) + "...";
			mi_LogView.Write(LogView.eType.Trace, "WriteFormattedText('" + s_Text + "')");

			// Each node starts from a copy of the format on top of the stack.
			TxtRangeFormat i_NewWr = new TxtRangeFormat((TxtRangeFormat)i_CurDisplay.Peek());
			if (x_Node.HasChildNodes) {
				// write child nodes
				Boolean b_PushPop = i_NewWr.SetXmlData(x_Node);
				if (b_PushPop) i_CurDisplay.Push(i_NewWr);
				// Children are removed after being written; on overflow the method returns early
				// and the local stack is dropped by the caller.
				while (x_Node.HasChildNodes) {
					XmlNode x_Child = x_Node.ChildNodes[0];
					if (!WriteFormattedText(x_Child, f_MaxHeight, i_CurDisplay)) return false;
					x_Node.RemoveChild(x_Child);
				}
				if (b_PushPop) i_CurDisplay.Pop();
			}
			else {
				// write single text
				string s_ToDo = x_Node.InnerText;
				// A limit of zero or less means no height check, so the whole text is appended in
				// one call.
				if (f_MaxHeight <= 0) { i_NewWr.Append(s_ToDo, 0); return true; }
				while (s_ToDo.Length > 0) {
					// Keeps the window message loop running during the word-by-word COM calls.
					System.Windows.Forms.Application.DoEvents();
					string s_Word = Functions.ExtractFirstWord(ref s_ToDo);
					// Text is appended word by word so it can stop at the first word that breaks
					// the height limit.
					if (!i_NewWr.Append(s_Word, f_MaxHeight)) {
						// The unwritten part stays in the node: if " beta" fails, the node keeps
						// "beta" followed by the rest, ready for the next slide.
						x_Node.InnerText = s_Word.TrimStart() + s_ToDo;
						return false;
					}
				}
			}
			return true;
		}
		#endregion

		#region Major Helper functions
		private void DrawHelperGrid(Slide i_Slide)
		{
			mi_LogView.Write(LogView.eType.Trace, "DrawHelperGrid()");

			// A line every 20 points; lines at multiples of 100 stay solid, the others are
			// dash-dot, all in light grey.
			for(int x=20; x<DOCUMENT_WIDTH; x+=20) {
				Microsoft.Office.Interop.PowerPoint.Shape i_VertLine = i_Slide.Shapes.AddLine(x, 0, x, DOCUMENT_HEIGHT);
				if (x%100 != 0) i_VertLine.Line.DashStyle = MsoLineDashStyle.msoLineDashDot;
				i_VertLine.Line.Weight = 1;
				i_VertLine.Line.ForeColor.RGB = 0xCCCCCC;
				System.Windows.Forms.Application.DoEvents();
			}
			// Horizontal lines run from 20 to 520, giving 26 lines, next to the 35 vertical lines
			// from 20 to 700.
			for(int y=20; y<DOCUMENT_HEIGHT; y+=20) {
				Microsoft.Office.Interop.PowerPoint.Shape i_HorzLine = i_Slide.Shapes.AddLine(0, y, DOCUMENT_WIDTH, y);
				if (y%100 != 0) i_HorzLine.Line.DashStyle = MsoLineDashStyle.msoLineDashDot;
				i_HorzLine.Line.Weight = 1;
				i_HorzLine.Line.ForeColor.RGB = 0xCCCCCC;
				System.Windows.Forms.Application.DoEvents();
			}
		}

		private Type GetTypeOfComObject(object o_COM)
		{
			Type t_Result = null;
			// Queries the object for each collected interface GUID and returns the first one it
			// supports, or null.
			IntPtr p_Unknown = Marshal.GetIUnknownForObject(o_COM);
			if (p_Unknown == IntPtr.Zero) return null;
			foreach(Type t_Type in mi_Interfaces) {
				Guid guid = t_Type.GUID;
				IntPtr p_Type;
				Marshal.QueryInterface(p_Unknown, ref guid, out p_Type);
				if (p_Type != IntPtr.Zero) {
					// Each reference obtained here is released, as is the IUnknown pointer after
					// the loop.
					Marshal.Release(p_Type);
					t_Result = t_Type;
					break;
				}
			}
			Marshal.Release(p_Unknown);
			return t_Result;
		}

		private void SetProperties(object o_COM, Type t_COM, Hashtable i_Properties, string s_Name)
		{
			mi_LogView.Write(LogView.eType.Trace, "SetProperties(" + s_Name + ")");
			// The keys are copied first, so the hashtable may change while the loop runs.
			ArrayList keys = new ArrayList(i_Properties.Keys);
			foreach(string s_Key in keys) {
				string s_Value = Functions.GetRemoveAttribStr(null, i_Properties, s_Key, null);
				SetPropertyList(o_COM, t_COM, s_Key, s_Value);
			}
		}

		private void SetPropertyList(object o_COM, Type t_COM, string s_PropList, string s_Value)
		{
			string s_Text = string.Format("SetPropertyList({0} = '{1}')", s_PropList, s_Value);
			mi_LogView.Write(LogView.eType.Trace, s_Text);
			try {
				// The key is a dotted path: "TextFrame.TextRange.Font.Size" reads TextFrame,
				// TextRange and Font, then sets Size.
				string[] parts = s_PropList.Split('.');
				int next = 0;
				// On a Shape a leading "Shape." is skipped, so "Shape.Fill.Visible" and
				// "Fill.Visible" act the same.
				if (t_COM == typeof(Microsoft.Office.Interop.PowerPoint.Shape) && s_PropList.StartsWith("Shape.")) ++next;
				for(; next < parts.Length - 1; ++next) {
					GetProperty(o_COM, t_COM, parts[next], out o_COM, out t_COM);
				}
				SetProperty(o_COM, t_COM, parts[next], s_Value);
			} catch (Exception ex) {
				// The attempted assignment is logged again at Normal level when DetailedLogging is
				// off, to give the error its context.
				if (!Defaults.DetailedLogging) mi_LogView.Write(LogView.eType.Normal, s_Text);
				mi_LogView.Write(LogView.eType.Error, "Error setting property: " + ex.Message);
			}
		}

		private void SetProperty(object o_COM, Type t_COM, string s_Prop, string s_Value)
		{
			System.Windows.Forms.Application.DoEvents();
			PropertyInfo pi = t_COM.GetProperty(s_Prop);
			if (pi == null) {
				// A name that is no property is run as a parameterless method, and the value is
				// ignored.
				MethodInfo mi = t_COM.GetMethod(s_Prop);
				if (mi == null) throw new Exception("The property " + t_COM.Name + "." + s_Prop + " does not exist.");
				try { mi.Invoke(o_COM, null); }
				catch { throw new Exception("Could not execute the method " + t_COM.Name + "." + s_Prop + "()"); }
				return;
			}
			object newValue = GetTypedValue(pi.PropertyType, s_Value);
			try { pi.SetValue(o_COM, newValue, null); }
			catch { throw new Exception("Could not set the value."); }
		}

		private object GetTypedValue(Type t_Value, string s_Value)
		{
			object o_Value = null;
			if (t_Value.IsEnum) {
				// Values "true" and "false" for enum properties go through ToMsoBool; any other
				// value must match an enum member name exactly, with case.
				if (s_Value == "true" || s_Value == "false") o_Value = Functions.ToMsoBool(s_Value);
				else {
					try   { o_Value = Enum.Parse(t_Value, s_Value, false); }
					catch { throw new Exception("Invalid enum value: " + s_Value); }
				}
			} else if (t_Value == typeof(int)) o_Value = Functions.NumberToInt(s_Value);
			else if (t_Value == typeof(float)) o_Value = Functions.ToFloat(s_Value);
			else if (t_Value == typeof(string)) o_Value = s_Value;
			else throw new Exception("Unknown property type: " + t_Value.Name);
			return o_Value;
		}

		/// <summary>
		/// A path step is first read as a property; if there is none, it is used as an enum index
		/// into the object's get_Item.
		/// </summary>
		private void GetProperty(object o_COM, Type t_COM, string s_Property, out object o_Value, out Type t_Value)
		{
			o_Value = null; t_Value = null;
			System.Windows.Forms.Application.DoEvents();
			PropertyInfo pi = t_COM.GetProperty(s_Property);
			if (pi != null) {
				o_Value = pi.GetValue(o_COM, null);
				t_Value = pi.PropertyType;
				return;
			}
			MethodInfo ind = t_COM.GetMethod("get_Item");
			if (ind == null) throw new Exception(t_COM.Name + "." + s_Property + " is invalid.");
			ParameterInfo para = ind.GetParameters()[0];
			Type         type  = para.ParameterType;
			if (!type.IsEnum) throw new Exception(t_COM.Name + "." + s_Property + " is invalid.");
			// For a cell, "Borders.ppBorderTop.DashStyle" reads Borders, then
			// get_Item(ppBorderTop), then sets DashStyle on that border.
			object idx = Enum.Parse(type, s_Property, false);
			o_Value = ind.Invoke(o_COM, new object[]{idx});
			t_Value = ind.ReturnType;
		}
		#endregion
    }
}
