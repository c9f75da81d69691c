/*
 * Reads a PowerPoint presentation through COM interop and writes each slide as an XML file of
 * shapes and shared styles. LoadPresentation must run first: it starts PowerPoint, opens the file
 * read-only and, outside default mode, fills mi_Defaults from the embedded DefaultShapes.xml.
 * AnalyzeSlide walks each shape, and each row and cell of a table, with RecursiveAnalyzeCOM, which
 * turns readable and writable scalar properties into dotted path attributes and drops values equal
 * to the defaults; AnalyzeCOM then prunes redundant ones. The attribute sets are grouped by
 * element name in a StyleList, CompressStyles moves shared values into common styles, and the
 * result is saved. AnalyzeDefaults instead switches the instance into default mode, which analyzes
 * slide 0 of DefaultShapes.ppt and writes the attributes directly onto the shapes.
 */
using System;
using System.Collections;

using Microsoft.Office.Core;

using P = Microsoft.Office.Interop.PowerPoint;

namespace PowerPointCreator
{
	public class PPPanalyzer
	{
		/// <summary>
		/// Null until LoadPresentation and again after ClosePowerPoint; the analysis methods check
		/// mi_Pres before touching the presentation.
		/// </summary>
		private P.Application mi_App;
		private P.Presentation mi_Pres;
		/// <summary>
		/// File name without folder or extension, used to name the output XML files.
		/// </summary>
		private string ms_FileName;
		private LogView mi_LogView;
		/// <summary>
		/// Default mode, set by AnalyzeDefaults and never cleared: defaults are not loaded, every
		/// value is recorded, and attributes go onto the shapes instead of into styles.
		/// </summary>
		private bool mb_DefaultShapes = false;
		/// <summary>
		/// Maps an element name such as AutoShape, Row or Cell to a Hashtable of attribute path to
		/// default value string; RecursiveAnalyzeCOM omits values equal to these.
		/// </summary>
		private Hashtable mi_Defaults = new Hashtable();

		public PPPanalyzer(LogView i_LogView)
		{
			mi_LogView = i_LogView;
			mi_LogView.Write(LogView.eType.Trace, "PPPanalyzer Constructor");
		}

		public void AnalyzeDefaults()
		{
			mi_LogView.Write(LogView.eType.Trace, "AnalyzeDefaults()");
			// Must be set before LoadPresentation so that no defaults are read while the defaults
			// file itself is being produced.
			mb_DefaultShapes = true;
			string s_PptFile = Functions.GetRelFile("..\\Resources\\DefaultShapes.ppt");
			string s_XmlFile = Functions.GetRelFile("..\\Resources\\DefaultShapes.xml");
			LoadPresentation(s_PptFile);
			// Only the first slide is analyzed; in this mode AnalyzeSlide writes attributes for
			// just the first shape of each element type.
			AnalyzeSlide(0, s_XmlFile);
		}

		// Load the presentation.
		public void LoadPresentation(string s_PPS_File)
		{
			mi_LogView.Write(LogView.eType.Info, "LoadPresentation('" + s_PPS_File + "')");
			ms_FileName = System.IO.Path.GetFileNameWithoutExtension(s_PPS_File);

			// Start PowerPoint, and open the presentation.
			try
			{
				// Creating the interop class starts PowerPoint; any failure here is reported as a
				// missing Office install.
				mi_App = new P.ApplicationClass();
			}
			catch
			{
				throw new Exception("You must install Office 2007 or higher!");
			}
			// Version 12 is the lowest accepted.
			if (mi_App.Version.ToFloat() < 12)
			{
				throw new Exception("You must use Office 2007 or higher!");
			}

			mi_App.Visible = MsoTriState.msoTrue;
			mi_App.WindowState = P.PpWindowState.ppWindowMaximized;
			// Opened read-only, as a titled file, without a window of its own.
			mi_Pres = mi_App.Presentations.Open(
				s_PPS_File, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);

			if (mb_DefaultShapes == false)
			{
				System.Xml.XmlDocument x_Defaults = new System.Xml.XmlDocument();
				x_Defaults.LoadXml(Functions.ReadStringResource(
					"PowerPointCreator.Resources.DefaultShapes.xml"));
				ReadDefaultsFromXml(x_Defaults.SelectSingleNode("Root/Shapes"));
			}
		}

		/// <summary>
		/// Recursive, so elements at any depth become keys of mi_Defaults, including Row and Cell
		/// nested inside a table shape. Hashtable.Add throws ArgumentException if an element name
		/// repeats or an element repeats an attribute.
		/// </summary>
		void ReadDefaultsFromXml(System.Xml.XmlNode x_Node)
		{
			foreach (System.Xml.XmlNode x_Shape in x_Node)
			{
				Hashtable i_Attribs = new Hashtable();
				foreach (System.Xml.XmlAttribute x_Attrib in x_Shape.Attributes)
				{
					i_Attribs.Add(x_Attrib.Name, x_Attrib.InnerText);
				}
				mi_Defaults.Add(x_Shape.Name, i_Attribs);
				ReadDefaultsFromXml(x_Shape);
			}
		}

		// Get the number of slides in the presentation.
		public int SlideCount
		{
			// Returns 0 before a presentation is loaded.
			get
			{
				if (mi_Pres != null)
				{
					return mi_Pres.Slides.Count;
				}
				return 0;
			}
		}

		// The presentation is no longer needed, so release the classes.
		public void ClosePowerPoint()
		{
			// Does nothing if PowerPoint was never started; afterwards LoadPresentation must run
			// again before any analysis.
			if (mi_App != null)
			{
				mi_App.Quit();
				mi_Pres = null;
				mi_App = null;
			}
		}

		public void AnalyzePresentation(string s_OutputPath)
		{
			mi_LogView.Write(LogView.eType.Info, "AnalyzePresentation('" + s_OutputPath + "')");
			if (mi_Pres == null)
			{
				throw new Exception("You must call LoadPresentation() before!");
			}

			// In default mode the output path argument is ignored and only slide 0 is written to
			// the Resources folder as the file name plus .xml.
			if (mb_DefaultShapes)
			{
				s_OutputPath = Functions.GetRelFile("..\\Resources\\");
				AnalyzeSlide(0, s_OutputPath + ms_FileName + ".xml");
				return;
			}

			if (s_OutputPath == null)
			{
				s_OutputPath = System.IO.Directory.GetCurrentDirectory() + @"\Analyzer\";
			}
			s_OutputPath = Functions.TerminatePath(s_OutputPath);
			System.IO.Directory.CreateDirectory(s_OutputPath);

			// Indexes are zero-based here, so the third slide of Deck.ppt goes to
			// Deck_Slide02.xml; D2 pads to two digits but does not shorten larger numbers.
			for (int s32_Slide = 0; s32_Slide < mi_Pres.Slides.Count; s32_Slide++)
			{
				AnalyzeSlide(s32_Slide, s_OutputPath + ms_FileName + "_Slide" + s32_Slide.ToString("D2") + ".xml");
			}
		}

		/// <summary>
		/// One attribute set headed for a style element: x_Node is the element that references it
		/// (null for a common style from CompressStyles), s_Name its own style name, s_Common a
		/// comma-terminated list of common styles it also uses.
		/// </summary>
		class cStyle
		{
			public System.Xml.XmlElement x_Node;
			public Hashtable i_Attribs;
			public string s_Name;
			public string s_Common;

			public cStyle(System.Xml.XmlNode xNode, Hashtable iAttribs)
			{
				x_Node = (System.Xml.XmlElement)xNode;
				i_Attribs = iAttribs;
				s_Name = "";
				s_Common = "";
			}
		}

		/// <summary>
		/// Groups cStyle entries by element name, each in an ArrayList kept in AddStyle call order;
		/// CompressStyles uses these positions as style indexes.
		/// </summary>
		class StyleList
		{
			public Hashtable Styles = new Hashtable();

			public void AddStyle(System.Xml.XmlNode x_Node, Hashtable i_Attribs)
			{
				ArrayList i_Styles = (ArrayList)Styles[x_Node.Name];
				if (i_Styles == null)
				{
					i_Styles = new ArrayList();
				}
				i_Styles.Add(new cStyle(x_Node, i_Attribs));
				// Stores a newly created list; for an existing one it writes back the same
				// reference.
				Styles[x_Node.Name] = i_Styles;
			}
		}

		public void AnalyzeSlide(int s32_Slide, string s_XmlFile)
		{
			mi_LogView.Write(LogView.eType.Info, "AnalyzeSlide(" + s32_Slide + ", '" + s_XmlFile + "')");
			if (mi_Pres == null)
			{
				throw new Exception("You must call LoadPresentation() before!");
			}
			if (s32_Slide < 0 || s32_Slide >= mi_Pres.Slides.Count)
			{
				throw new Exception("Invalid Slide Index!");
			}
			// PowerPoint collections are 1-based, so the zero-based index is shifted.
			P.Slide i_Slide = mi_Pres.Slides[s32_Slide + 1];

			XML x_Root = new XML();
			System.Xml.XmlNode x_Styles = XML.AppendChildNode(x_Root.Root, "Styles");
			System.Xml.XmlNode x_Shapes = XML.AppendChildNode(x_Root.Root, "Shapes");

			StyleList i_StyleList = new StyleList();
			foreach (P.Shape i_Shape in i_Slide.Shapes)
			{
				System.Windows.Forms.Application.DoEvents();
				// The enum name without its first three characters becomes the element name and
				// the key into mi_Defaults, e.g. msoAutoShape gives AutoShape.
				string s_ShapeType = i_Shape.Type.ToString().Substring(3);
				System.Xml.XmlElement x_Shape = (System.Xml.XmlElement)XML.AppendChildNode(x_Shapes, s_ShapeType);
				Hashtable i_Attribs = new Hashtable();
				AnalyzeCOM(i_Shape, typeof(P.Shape), i_Attribs, (Hashtable)mi_Defaults[s_ShapeType]);

				// discard some attributes for Common!
				i_Attribs.Remove("Shape.Left");
				i_Attribs.Remove("Shape.Top");
				i_Attribs.Remove("Shape.Width");
				i_Attribs.Remove("Shape.Height");
				// Outside default mode, name and geometry are written directly onto the element
				// below, so they are kept out of the style.
				i_Attribs.Remove("Shape.Name");

				if (!mb_DefaultShapes)
				{
					x_Shape.SetAttribute("Name", i_Shape.Name);
					// Lines are stored by their end points, derived as Left+Width and Top+Height,
					// e.g. Left 10, Width 50 gives EndX 60; a flipped line begins at that end.
					if (i_Shape.Type == MsoShapeType.msoLine)
					{
						// With HorizontalFlip set, Left 10 and Width 50 give BeginX 60 and EndX
						// 10.
						float f_FlipX = (i_Shape.HorizontalFlip == MsoTriState.msoTrue) ? i_Shape.Width : 0;
						float f_FlipY = (i_Shape.VerticalFlip == MsoTriState.msoTrue) ? i_Shape.Height : 0;
						x_Shape.SetAttribute("BeginX", "" + (i_Shape.Left + f_FlipX));
						x_Shape.SetAttribute("BeginY", "" + (i_Shape.Top + f_FlipY));
						x_Shape.SetAttribute("EndX", "" + (i_Shape.Left + i_Shape.Width - f_FlipX));
						x_Shape.SetAttribute("EndY", "" + (i_Shape.Top + i_Shape.Height - f_FlipY));
					}
					else
					{
						x_Shape.SetAttribute("Left", "" + i_Shape.Left);
						x_Shape.SetAttribute("Top", "" + i_Shape.Top);
						x_Shape.SetAttribute("Width", "" + i_Shape.Width);
						x_Shape.SetAttribute("Height", "" + i_Shape.Height);
					}
				}

				switch (i_Shape.Type)
				{
					case MsoShapeType.msoAutoShape:
						// The AutoShape type is an element attribute, not a style value, so it
						// leaves the attribute set.
						x_Shape.SetAttribute("AutoShapeType", i_Shape.AutoShapeType.ToString());
						i_Attribs.Remove("Shape.AutoShapeType");
						break;
					case MsoShapeType.msoTable:
						string s_Widths = "";
						for (int i = 0; i < i_Shape.Table.Columns.Count; i++)
						{
							if (i > 0) s_Widths += ",";
							// Widths are truncated to whole numbers, e.g. columns of 100.7 and 80
							// give "100,80".
							s_Widths += "" + (int)i_Shape.Table.Columns[i + 1].Width;
						}
						x_Shape.SetAttribute("ColumnWidths", s_Widths);
						for (int s32_Row = 1; s32_Row <= i_Shape.Table.Rows.Count; s32_Row++)
						{
							P.Row i_Row = i_Shape.Table.Rows[s32_Row];
							Hashtable i_RowAttribs = new Hashtable();
							// A Row is analyzed with an empty root path, so its keys are bare
							// property names.
							AnalyzeCOM(i_Row, typeof(P.Row), i_RowAttribs, (Hashtable)mi_Defaults["Row"]);
							System.Xml.XmlNode x_Row = XML.AppendChildNode(x_Shape, "Row");
							i_StyleList.AddStyle(x_Row, i_RowAttribs);

							for (int s32_Col = 1; s32_Col <= i_Row.Cells.Count; s32_Col++)
							{
								P.Cell i_Cell = i_Row.Cells[s32_Col];
								Hashtable i_CellAttribs = new Hashtable();
								// A cell reaches its shape through its Shape property, so its keys
								// read Shape.… like a shape's, which is why the same geometry keys
								// are removed below.
								AnalyzeCOM(i_Cell, typeof(P.Cell), i_CellAttribs, (Hashtable)mi_Defaults["Cell"]);

								// discard some attributes for Common!
								i_CellAttribs.Remove("Shape.Left");
								i_CellAttribs.Remove("Shape.Top");
								i_CellAttribs.Remove("Shape.Width");
								i_CellAttribs.Remove("Shape.Height");
								System.Xml.XmlNode x_Cell = XML.AppendChildNode(x_Row, "Cell");
								i_StyleList.AddStyle(x_Cell, i_CellAttribs);
							}
						}
						break;
				}

				// style are not written yet
				i_StyleList.AddStyle(x_Shape, i_Attribs);
			}

			// make the styles unique and compressed
			if (!mb_DefaultShapes)
			{
				// Compression also assigns each style its name; without it s_Name stays empty.
				CompressStyles(i_StyleList);
			}
			foreach (string s_Name in i_StyleList.Styles.Keys)
			{
				System.Windows.Forms.Application.DoEvents();
				ArrayList i_Styles = (ArrayList)i_StyleList.Styles[s_Name];
				if (mb_DefaultShapes)
				{
					// Default mode uses only the first entry per element name and writes its
					// attributes, sorted by name, straight onto its element; later entries of that
					// type get nothing and the Styles section stays empty.
					cStyle i_Def = (cStyle)i_Styles[0];
					ArrayList i_Sorted = new ArrayList(i_Def.i_Attribs.Keys);
					i_Sorted.Sort();
					foreach (string s_Key in i_Sorted)
					{
						i_Def.x_Node.SetAttribute(s_Key, (string)i_Def.i_Attribs[s_Key]);
					}
				}
				else
				{
					for (int i = 0; i < i_Styles.Count; i++)
					{
						cStyle i_Style = (cStyle)i_Styles[i];
						if (i_Style.i_Attribs.Count == 0)
						{
							i_Style.s_Name = ""; // empty style
						}
						// An element with no style at all gets no Style attribute, which would name an undefined style.
						if (i_Style.x_Node != null && (i_Style.s_Common + i_Style.s_Name).Length > 0)
						{
							// combine the style references
							string s_Styles = i_Style.s_Common + i_Style.s_Name;
							// For example s_Common "Cell_Common_00," with s_Name "Cell_03" gives
							// Style="Cell_Common_00,Cell_03"; with no own attributes only the
							// trailing comma is trimmed.
							i_Style.x_Node.SetAttribute("Style", s_Styles.TrimEnd(new char[] { ',' }));
						}
						// Common styles, whose x_Node is null, reach only this branch and emit
						// just their style element, named by s_Name, with attributes sorted so the
						// output order is fixed.
						if (i_Style.i_Attribs.Count > 0)
						{
							System.Xml.XmlElement x_Style = (System.Xml.XmlElement)XML.AppendChildNode(x_Styles, i_Style.s_Name);
							ArrayList i_Sorted = new ArrayList(i_Style.i_Attribs.Keys);
							i_Sorted.Sort();
							foreach (string s_Key in i_Sorted)
							{
								x_Style.SetAttribute(s_Key, (string)i_Style.i_Attribs[s_Key]);
							}
						}
					}
				}
			}

			// write the file
			x_Root.Save(s_XmlFile);
		}

		/// <summary>
		/// Works per element name with a repeated greedy pass: index which styles share each
		/// attribute=value pair, pick the index list with the highest weight, move its pairs into a
		/// new common style and strip them from the styles sharing them, until no list is worth
		/// extracting.
		/// </summary>
		void CompressStyles(StyleList i_StyleList)
		{
			mi_LogView.Write(LogView.eType.Trace, "CompressStyles()");
			foreach (string s_Name in i_StyleList.Styles.Keys)
			{
				System.Windows.Forms.Application.DoEvents();
				int n_Common = 0;
				ArrayList styles = (ArrayList)i_StyleList.Styles[s_Name];

				// collect text, so it can be switched off
				for (int i = 0; i < styles.Count; i++)
				{
					cStyle i_First = (cStyle)styles[i];
					if (i_First.i_Attribs.ContainsKey("Shape.TextFrame.TextRange.Text"))
					{
						// The text becomes the element's inner text and leaves the attributes, so
						// it never takes part in a common style.
						i_First.x_Node.InnerText = (string)i_First.i_Attribs["Shape.TextFrame.TextRange.Text"];
						i_First.i_Attribs.Remove("Shape.TextFrame.TextRange.Text");
					}
				}

				while (true)
				{
					// make index which attribute is anywhere in the shapes or not
					Hashtable i_NumStyles = new Hashtable();
					// Common styles appended in earlier passes have a null x_Node and are skipped,
					// so only real elements are indexed and named.
					for (int i = 0; i < styles.Count; i++)
					{
						cStyle i_Style = (cStyle)styles[i];
						if (i_Style.x_Node != null)
						{
							i_Style.s_Name = string.Format("{0}_{1}", s_Name, i.ToIndexer(2));
							foreach (string s_Attrib in i_Style.i_Attribs.Keys)
							{
								string s_value = (string)i_Style.i_Attribs[s_Attrib];
								string key = s_Attrib + "=" + s_value;
								// Each attribute=value pair maps to a comma-terminated list of
								// four-digit indexes of the styles holding it, e.g. "0000,0002,";
								// every entry takes five characters.
								i_NumStyles[key] = i_NumStyles[key].ToStr() + i.ToString("D4") + ",";
							}
						}
					}

					// find out which attribute is used most in all styles
					string s_CommonList = "";
					int n_MaxWeight = 0;
					Hashtable i_UseCounts = new Hashtable();
					// Since each entry is five characters, length / 5 is the number of styles, so
					// weight is pairs seen with this list times styles sharing it; e.g. 3 pairs on
					// the same 4 styles reach 3 × 20 / 5 = 12.
					foreach (string s_IndexList in i_NumStyles.Values)
					{
						// count how ofen it is used
						int n_Used = i_UseCounts[s_IndexList].ToInt() + 1;
						i_UseCounts[s_IndexList] = n_Used;

						// calculate the weight of each entry
						// using several common attributes is more interesting
						int n_Weight = (n_Used * s_IndexList.Length) / 5;

						// find out which one is most useful
						if (n_Weight > n_MaxWeight)
						{
							n_MaxWeight = n_Weight;
							s_CommonList = s_IndexList;
						}
					}

					// abort if no more weight is found
					// abort entirely if there are no more common attribs found
					if (n_MaxWeight < 10 || s_CommonList.Length < 10)
					{
						// A list under 10 characters names fewer than two styles; for two styles
						// at least 5 identical pairs are needed to reach weight 10.
						break;
					}

					// select all to eliminate now
					ArrayList i_Eliminate = new ArrayList();
					foreach (string key in i_NumStyles.Keys)
					{
						// Exact string match: only pairs held by precisely the chosen set of
						// styles are extracted.
						if ((string)i_NumStyles[key] == s_CommonList)
						{
							i_Eliminate.Add(key);
						}
					}

					// make a new common style
					cStyle i_Common = new cStyle(null, new Hashtable());
					foreach (string key in i_Eliminate)
					{
						string[] a_Key = key.SplitAtFirst("=");
						// Each key is split back into attribute path and value at its first '='.
						i_Common.i_Attribs[a_Key[0]] = a_Key[1];
					}
					// n_Common numbers the common styles of this element name within the call.
					i_Common.s_Name = string.Format("{0}_Common_{1}", s_Name, (n_Common++).ToIndexer(2));
					// Appended after the real styles, so the indexes recorded in s_CommonList still
					// point at the original entries.
					styles.Add(i_Common);

					// remove the entries and reference the new common style
					foreach (string s_StyleIndex in s_CommonList.Split(new char[] { ',' }))
					{
						// Skips the empty piece after the trailing comma.
						if (s_StyleIndex.Length > 0)
						{
							int n_Style = s_StyleIndex.ToInt();
							cStyle i_Style = (cStyle)styles[n_Style];
							foreach (string key in i_Eliminate)
							{
								string[] a_Key = key.SplitAtFirst("=");
								// Removed pairs cannot be picked again, so each pass shrinks the
								// attribute sets and the while loop ends.
								i_Style.i_Attribs.Remove(a_Key[0]);
							}
							// Kept with a trailing comma; AnalyzeSlide trims the last one.
							i_Style.s_Common += i_Common.s_Name + ",";
						}
					}
				}
			}
		}

		/// <summary>
		/// Fills i_Attributes through RecursiveAnalyzeCOM, then removes duplicate or unwanted
		/// entries; keys are copied into an ArrayList before each removal loop because a Hashtable
		/// cannot change while it is enumerated.
		/// </summary>
		void AnalyzeCOM(object o_COM, Type t_COM, Hashtable i_Attributes, Hashtable i_Defaults)
		{
			RecursiveAnalyzeCOM(o_COM, t_COM, "", i_Attributes, i_Defaults);

			// clean up bulky redundant attribs. It is not good to cross attributes for different objects, because they are usually not related!
			object s_Text = i_Attributes["Shape.TextFrame.TextRange.Text"];
			// In default mode these text keys are removed whether or not they match, and the ||
			// short-circuit means a null s_Text is never dereferenced.
			if (mb_DefaultShapes || s_Text != null)
			{
				if (mb_DefaultShapes || s_Text.Equals(i_Attributes["Shape.TextFrame.TextRange.ActionSettings.ppMouseClick.Hyperlink.TextToDisplay"]))
					i_Attributes.Remove("Shape.TextFrame.TextRange.ActionSettings.ppMouseClick.Hyperlink.TextToDisplay");
				if (mb_DefaultShapes || s_Text.Equals(i_Attributes["Shape.TextFrame.TextRange.ActionSettings.ppMouseOver.Hyperlink.TextToDisplay"]))
					i_Attributes.Remove("Shape.TextFrame.TextRange.ActionSettings.ppMouseOver.Hyperlink.TextToDisplay");
				if (mb_DefaultShapes || s_Text.Equals(i_Attributes["Shape.TextFrame2.TextRange.Text"]))
					i_Attributes.Remove("Shape.TextFrame2.TextRange.Text");
				if (mb_DefaultShapes || s_Text.Equals(i_Attributes["Shape.TextEffect.Text"]))
					i_Attributes.Remove("Shape.TextEffect.Text");
			}

			ArrayList i_AttribKeys = new ArrayList(i_Attributes.Keys);
			foreach (string s_Attrib in i_AttribKeys)
			{
				// remove attribs that are already set
				if (s_Attrib.EndsWith("Font.NameAscii") || s_Attrib.EndsWith("Font.NameOther")
					|| s_Attrib.EndsWith("ObjectThemeColor") || s_Attrib.EndsWith("SchemeColor")
					|| s_Attrib.IndexOf(".ppBorderDiagonalUp.") >= 0
					|| s_Attrib.IndexOf(".ppBorderDiagonalDown.") >= 0)
				{
					i_Attributes.Remove(s_Attrib);
				}
			}
			i_AttribKeys = new ArrayList(i_Attributes.Keys); // again, in case some have been removed
			if (mb_DefaultShapes)
			{
				// get rid of some basic default settings, to create default Shapes.xml
				foreach (string s_Attrib in i_AttribKeys)
				{
					if (s_Attrib.EndsWith(".Text")
						|| s_Attrib.EndsWith("Font.Color.RGB")
						|| s_Attrib.EndsWith("Font.Bold"))
					{
						i_Attributes.Remove(s_Attrib);
					}
					else if (s_Attrib.StartsWith("Borders.") && s_Attrib.EndsWith(".Weight"))
					{
						i_Attributes.Remove(s_Attrib);
					}
				}
			}
			else
			{
				// remove textRange and other text attribs that are the same as shape attribs.
				// they are usually identical in simple shapes, but still different in most cases
				foreach (string s_Attrib in i_AttribKeys)
				{
					if (s_Attrib.StartsWith("Shape.TextFrame2."))
					{
						string s_Attrib2 = s_Attrib.Replace("Shape.TextFrame2.", "Shape.TextFrame.");
						// A TextFrame2 key with no TextFrame counterpart compares against null and
						// is kept.
						if (i_Attributes[s_Attrib].Equals(i_Attributes[s_Attrib2]))
						{
							i_Attributes.Remove(s_Attrib);
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks the public properties of t_COM by reflection, extending s_ObjPath with each
		/// property name, recursing into objects and recording writable enum, Int32, Single and
		/// String values under the full dotted path.
		/// </summary>
		void RecursiveAnalyzeCOM(object o_COM, Type t_COM, string s_ObjPath, Hashtable i_Attributes, Hashtable i_Defaults)
		{
			mi_LogView.Write(LogView.eType.Trace, "RecursiveAnalyzeCOM(" + t_COM + ")");
			if (t_COM == typeof(P.Shape))
			{
				// it is the root call, so reset
				if (s_ObjPath.Length == 0)
				{
					s_ObjPath = "Shape";
				}
			}
			if (s_ObjPath.Length > 0) s_ObjPath += ".";
			System.Windows.Forms.Application.DoEvents();

			foreach (System.Reflection.PropertyInfo i_Property in t_COM.GetProperties())
			{
				// Application and Parent lead back up the object model and are skipped.
				if (i_Property.CanRead && i_Property.Name != "Application" && i_Property.Name != "Parent")
				{
					object o_Field = null;
					if (i_Property.Name == "Item")
					{
						// many classes have an 'Item' property, which can not be called
						System.Reflection.MethodInfo i_GetItem = t_COM.GetMethod("get_Item");
						// Only indexers taking an enum are walked: each enum value is tried in
						// order and its name becomes the path segment, as in ppMouseClick;
						// indexers with other parameter types are not walked.
						Type t_Dim = i_GetItem.GetParameters()[0].ParameterType;
						if (t_Dim.IsEnum)
						{
							foreach (object o_Dim in Enum.GetValues(t_Dim))
							{
								try
								{
									o_Field = i_GetItem.Invoke(o_COM, new object[] { o_Dim });
								}
								catch
								{
									// The first failing value ends the walk; later enum values are
									// not tried.
									break; // can also fail for Enumerators
								}

								string s_ObjPath2 = s_ObjPath + o_Dim.ToString();
								Type t_COM2 = i_GetItem.ReturnType;
								RecursiveAnalyzeCOM(o_Field, t_COM2, s_ObjPath2, i_Attributes, i_Defaults);
							}
						}
					}
					else
					{
						string s_ObjPath2 = s_ObjPath + i_Property.Name;
						Type t_COM2 = i_Property.PropertyType;
						try
						{
							// A property that throws is treated as null and skipped.
							o_Field = i_Property.GetValue(o_COM, null);
						}
						catch
						{
						}
						if (o_Field != null)
						{
							if (t_COM2.IsEnum || t_COM2 == typeof(Int32) || t_COM2 == typeof(System.Single) || t_COM2 == typeof(System.String))
							{
								if (i_Property.CanWrite) // it is required for 'write-back'
								{
									if (i_Property.Name == "RGB" || i_Property.Name == "SchemeColor")
									{
										// Colors are stored as hex, e.g. 255 becomes 0x000000FF.
										o_Field = "0x" + ((int)o_Field).ToString("X8");
									}
									string s_Value = o_Field.ToString();
									// Without defaults for this element every value is kept;
									// otherwise a value equal to its default is left out, and a
									// path with no default compares against null and is kept.
									if (i_Defaults == null || (s_Value != (string)i_Defaults[s_ObjPath2]))
									{
										i_Attributes.Add(s_ObjPath2, s_Value);
									}
								}
							}
							else
							{
								RecursiveAnalyzeCOM(o_Field, t_COM2, s_ObjPath2, i_Attributes, i_Defaults);
							}
						}
					}
				}
			}
		}
	}
}
