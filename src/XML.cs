using System;
using System.Text;

using System.Xml;
using System.Windows.Forms;
using System.Collections;

namespace PowerPointCreator
{
	// Classes for Manipulating XML documents

	// This class wraps the Xml class to simplify XML document creation and manipulation.
	public class XML
	{
		#region --- Declarations ---

		/// <summary>
		/// Every file and new document must have a top-level element with this name.
		/// </summary>
		const string ROOT_NAME = "Root";

		string ms_File;	// Constructed file name
		/// <summary>
		/// Null until a document has loaded; the loading constructors throw rather than leave it
		/// null.
		/// </summary>
		XmlNode mx_Root = null;

		public XmlNode Root
		{
			get
			{
				return mx_Root;
			}
		}

		// Flag used to maintain controls.
		bool mb_WriteBlocked = false;

		#endregion

		#region --- Construct ---

		// On empty constructor, just create the root node
		public XML()
		{
			XmlDocument x_NewDoc = new XmlDocument();
			x_NewDoc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-16\"?><Root />");
			// ms_File stays null here, so the parameterless Save needs a path set by Save(string)
			// first.
			mx_Root = x_NewDoc.SelectSingleNode(ROOT_NAME);
		}

		// Constructor reads the specified file in readonly mode.
		public XML(string s_File)
		{
			ms_File = s_File;
			XmlDocument x_Doc = new XmlDocument();
			// No resolver, so external DTDs and entities are not fetched while the file loads.
			x_Doc.XmlResolver = null;
			try
			{
				string s_Xml = Functions.ReadFileIntoString(s_File, Encoding.Default);
				// The file is passed through HtmlToXml first, so HTML-style markup loads as XML.
				x_Doc.LoadXml(HtmlParser.HtmlToXml(s_Xml));
				mx_Root = x_Doc.SelectSingleNode(ROOT_NAME);
			}
			catch (Exception e)
			{
				// Wraps every load or parse failure with the file name; the original exception
				// type is lost.
				throw new Exception("Error reading XML file:\n" + s_File + "\n" + e.Message);
			}

			// Check the xml file has a root node
			if (mx_Root == null)
				throw new Exception("The Xml file is invalid (no Root node):\n" + s_File);
		}

		#endregion

		#region --- Xml Interface ---
		
		// Save
		public bool Save()
		{
			return Save(ms_File);
		}

		// Save As
		public bool Save(string s_File)
		{
			// Recorded before saving, so a later Save() targets this path even if this save
			// failed.
			ms_File = s_File;
			try
			{
				// Clears the write protection first so a read-only file can be overwritten.
				Functions.RemoveWriteProtection(s_File);
				Root.OwnerDocument.Save(s_File);
			}
			catch (Exception e)
			{
				throw new Exception("Error saving XML file\n" + s_File + "\n" + e.Message);
			}
			return true;
		}

		// Write values of controls to Xml.
		public bool WriteCtrls(string s_Path, Hashtable i_Controls)
		{
			// check if writing is blocked
			if (mb_WriteBlocked)
				return true;

			XmlNode x_Node = CreateSubNode(Root, s_Path);
			if (x_Node == null)
				return false;

			// Write controls
			foreach (Control i_Ctrl in i_Controls.Keys)
			{
				// Controls are stored by name with the prefix removed, for example txtName becomes
				// Name; ReadCtrls must strip the same prefixes.
				string s_Name = i_Ctrl.Name;
				
				// remove format text
				if (s_Name.StartsWith("txt"))
					s_Name = s_Name.Substring(3);
				if (s_Name.StartsWith("check"))
					s_Name = s_Name.Substring(5);
				if (s_Name.StartsWith("combo"))
					s_Name = s_Name.Substring(5);

				// check-box
				if (i_Ctrl is CheckBox)
				{
					WriteSubNode(x_Node, s_Name, ((CheckBox)i_Ctrl).Checked);
					continue;
				}

				// text box
				if (i_Ctrl is TextBox)
				{
					WriteSubNode(x_Node, s_Name, ((TextBox)i_Ctrl).Text);
					continue;
				}

				// combo box
				if (i_Ctrl is ComboBox)
				{
					WriteSubNode(x_Node, s_Name, ((ComboBox)i_Ctrl).Text);
					continue;
				}

				// form
				if (i_Ctrl is Form)
				{
					Form i_Form = ((Form)i_Ctrl);
					// Position is saved only in the normal state, so a minimised or maximised size
					// never overwrites the last normal bounds.
					if (i_Form.WindowState == FormWindowState.Normal)
					{
						// Form keys use the full Name plus a suffix, not the stripped name.
						WriteSubNode(x_Node, i_Form.Name + "_Top", i_Form.Top);
						WriteSubNode(x_Node, i_Form.Name + "_Left", i_Form.Left);
						WriteSubNode(x_Node, i_Form.Name + "_Width", i_Form.Width);
						WriteSubNode(x_Node, i_Form.Name + "_Height", i_Form.Height);
					}
					continue;
				}

				// splitter
				if (i_Ctrl is Splitter)
					WriteSubNode(x_Node, s_Name, ((Splitter)i_Ctrl).SplitPosition);
			 }
			return true;
		}

		// For each control found in Xml, write current snapshot value to specified control
		public bool ReadCtrls(string s_Path, Hashtable i_Controls)
		{
			// Find the specified node
			XmlNode x_Node = FindSubNode(Root, s_Path);
			if (x_Node == null)
				return false;

			// block writing while setting values.
			mb_WriteBlocked = true;

			// read each control
			foreach (Control i_Ctrl in i_Controls.Keys)
			{
				string s_Name = i_Ctrl.Name;
				
				// remove format text
				if (s_Name.StartsWith("txt"))
					s_Name = s_Name.Substring(3);
				if (s_Name.StartsWith("check"))
					s_Name = s_Name.Substring(5);
				if (s_Name.StartsWith("combo"))
					s_Name = s_Name.Substring(5);

				// The Hashtable value is the default used when no stored node exists.
				string s_Text = ReadSubNode(x_Node, s_Name, Functions.ToStr(i_Controls[i_Ctrl]));

				// check-box
				if (i_Ctrl is CheckBox)
				{
					((CheckBox)i_Ctrl).Checked = (s_Text.ToUpper() == "TRUE");
					continue;
				}

				// text box
				if (i_Ctrl is TextBox)
				{
					((TextBox)i_Ctrl).Text = s_Text;
					continue;
				}

				// combo box
				if (i_Ctrl is ComboBox)
				{
					ComboBox i_Combo = (ComboBox) i_Ctrl;
					// Returns -1 when no item matches, which clears the selection.
					i_Combo.SelectedIndex = i_Combo.FindStringExact(s_Text);
					// An editable combo box gets back a typed text that is none of its items.
					if ((i_Combo.SelectedIndex < 0) && (i_Combo.DropDownStyle != ComboBoxStyle.DropDownList))
						i_Combo.Text = s_Text;
					continue;
				}

				// form
				if (i_Ctrl is Form)
				{
					Form i_Form = ((Form)i_Ctrl);
					if (i_Form.WindowState == FormWindowState.Normal)
					{
						i_Form.Top = ReadSubNode(x_Node, i_Form.Name + "_Top", (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height - i_Form.Height) / 2);
						i_Form.Left = ReadSubNode(x_Node, i_Form.Name + "_Left", (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - i_Form.Width) / 2);
						i_Form.Width = ReadSubNode(x_Node, i_Form.Name + "_Width", i_Form.Width);
						i_Form.Height = ReadSubNode(x_Node, i_Form.Name + "_Height", i_Form.Height);
					}
					continue;
				}

				// splitter
				if (i_Ctrl is Splitter)
					((Splitter)i_Ctrl).SplitPosition = Functions.ToInt(s_Text);
		 }

			// Set writing releaved; 
			mb_WriteBlocked = false;
			return true;
		}

		// Reading and writing of alternative settings
		public string Read(string s_Path, string s_Default)
		{
			return ReadSubNode(Root, s_Path, s_Default);
		}

		public int Read(string s_Path, int s32_Default)
		{
			string s_Default = Read(s_Path, s32_Default.ToString());
			try
			{
				// A non-numeric stored value falls back to the default.
				return int.Parse(s_Default);
			}
			catch 
			{
				return s32_Default;
			}
		}

		public bool Read(string s_Path, bool b_Default)
		{
			string s_Default = Read(s_Path, b_Default.ToString());
			// Any value other than case-insensitive "true" reads as false.
			return (s_Default.ToUpper() == "TRUE");
		}

		public void Write(string s_Path, object o_Value)
		{
			// Ignored while ReadCtrls is restoring values.
			if (!mb_WriteBlocked)
				WriteSubNode(Root, s_Path, o_Value.ToString());
		}


		#endregion

		#region --- Static functions ---
		// ***********************
		// Static Xml Functions
		// ***********************

		// Find a node in the Xml.
		// Specify path name ("ABC/DEF").
		// Null if not found.
		public static XmlNode FindSubNode(XmlNode i_Node, string s_Path)
		{
			// An empty path returns the given node itself.
			if (i_Node == null || s_Path.Length == 0)
				return i_Node;

			// Convert special windows chars
			s_Path = s_Path.Replace(" ", "_");

			// Find the node
			return i_Node.SelectSingleNode(s_Path);
		}

		// Creates the specified node in the Xml.
		// Specify path name ("ABC/DEF").
		public static XmlNode CreateSubNode(XmlNode i_Node, string s_Path)
		{
			if (i_Node == null || s_Path.Length == 0)
				return i_Node;

			XmlDocument x_Doc = i_Node.OwnerDocument;
			string[] s_Nodes;

			// Convert special windows chars
			s_Path = s_Path.Replace(" ", "_");

			// Build list of sub nodes
			s_Nodes = s_Path.Split('/');

			// Loop building nodes
			foreach (string s_Name in s_Nodes)
			{
				// Skips empty segments, so "A//B" and "/A" work like "A/B" and "A".
				if (s_Name == "") continue;
				// Reuses the first existing child of that name, so repeated calls never make
				// duplicates.
				XmlNode x_Node = i_Node.SelectSingleNode(s_Name);
				if (x_Node != null)
					i_Node = x_Node;
				else
					i_Node = i_Node.AppendChild(x_Doc.CreateElement(s_Name));
			}
			return i_Node;
		}

		// Appends a node in the Xml.
		// Specify path name ("TAG").
		public static XmlNode AppendChildNode(XmlNode i_Node, string s_Tag)
		{
			XmlDocument x_Doc = i_Node.OwnerDocument;
			return i_Node.AppendChild(x_Doc.CreateElement(s_Tag));
		}

		// Read the specified node.
		// Specify path name ("ABC/DEF").
		public static string ReadSubNode(XmlNode i_Node, string s_Path, string s_Default)
		{
			// Find the node
			XmlNode x_Node = FindSubNode(i_Node, s_Path);
			if (x_Node == null)
				return s_Default;

			// return the value.
			return Functions.ToStr(x_Node.InnerText);
		}

		// Strong typed read
		public static int ReadSubNode(XmlNode i_Node, string s_Path, int s32_Default)
		{
			// Find the node
			XmlNode x_Node = FindSubNode(i_Node, s_Path);
			if (x_Node == null)
				return s32_Default;
			try
			{
				// A missing or non-numeric value returns the default instead of throwing.
				return int.Parse(x_Node.InnerText);
			}
			catch 
			{
				return s32_Default;
			}
		}

		// Strong typed read
		public static bool ReadSubNode(XmlNode i_Node, string s_Path, bool b_Default)
		{
			// Find the node
			XmlNode x_Node = FindSubNode(i_Node, s_Path);
			if (x_Node == null)
				return b_Default;

			// return the value.
			return (x_Node.InnerText.ToUpper() == "TRUE");
		}

		// Write the specified node.
		// Specify path name ("ABC/DEF").
		public static void WriteSubNode(XmlNode i_Node, string s_Path, object o_Value)
		{
			// Find the node
			XmlNode x_Node = CreateSubNode(i_Node, s_Path);
			if (x_Node != null)
				x_Node.InnerText = Functions.ToStr(o_Value);
		}

		// Creates a node like: <A Name="xyz">
		public static XmlNode CreateSubNodeAttr(XmlNode i_Node, string s_Tag, string s_Name)
		{
			// Check if already exists
			if (i_Node == null || s_Tag.Length == 0 || s_Name.Length == 0)
				return null;
			// Returns an existing match, so the Name stays unique within this parent.
			XmlNode x_Found = FindSubNodeAttr(i_Node, s_Tag, s_Name);
			if (x_Found != null) return x_Found;

			// Create the new node
			XmlDocument x_Doc = i_Node.OwnerDocument;
			XmlElement x_Ele = x_Doc.CreateElement(s_Tag);
			// Always true here; the empty case has already returned null.
			if (s_Name.Length > 0)
				x_Ele.SetAttribute("Name", s_Name);
			return i_Node.AppendChild(x_Ele);
		}

		// Finds node like: <A Name="xyz">
		public static XmlNode FindSubNodeAttr(XmlNode i_Node, string s_Tag, string s_Name)
		{
			if (i_Node == null || s_Tag.Length == 0 || s_Name.Length == 0)
				return null;

			foreach (XmlNode i_Child in i_Node)
			{
				// if name and attribute match, return it
				if (string.Compare(i_Child.Name, s_Tag, true)==0 && CompareAttributeStr(i_Child, "Name", s_Name))
					return i_Child;
			}
			return null;
		}

		public static string GetAttributeStr(XmlNode i_Node, string s_AttrName)
		{
			if (i_Node == null) return "";
			XmlAttribute i_Attr = i_Node.Attributes[s_AttrName];
			if (i_Attr == null) return "";
			return i_Attr.Value;
		}

		public static int GetAttributeInt(XmlNode i_Node, string s_AttrName)
		{
			return Functions.ToInt(GetAttributeStr(i_Node, s_AttrName));
		}

		public static bool CompareAttributeStr(XmlNode i_Node, string s_AttrName, string s_Value)
		{
			if (i_Node == null) return false;
			string s_Str = GetAttributeStr(i_Node, s_AttrName);
			// An empty or missing attribute never matches, even an empty s_Value.
			if (s_Str.Length == 0) return false;
			return (string.Compare(s_Str, s_Value, true)==0); 
		}

		#endregion

	}
}
