using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using PowerPointCreator;
using Xunit;

// The tests share one display and the static Defaults: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PowerPointCreator.Tests
{
	static class Helpers
	{
		static LogView mi_LogView;

		// A LogView shown in a window, since LogView.Write needs its handle.
		public static LogView Log
		{
			get
			{
				if (mi_LogView == null)
				{
					Form i_Form = new Form();
					mi_LogView = new LogView();
					mi_LogView.Dock = DockStyle.Fill;
					i_Form.Controls.Add(mi_LogView);
					i_Form.Show();
				}
				return mi_LogView;
			}
		}

		// A new empty folder for one test's files.
		public static string NewFolder()
		{
			string s_Dir = Path.Combine(Path.GetTempPath(), "ppc_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(s_Dir);
			return s_Dir;
		}

		// Writes each template into s_Dir, inserts them in turn with PPPcreator, saves the
		// presentation as s_Dir/out.ppt and opens it again.
		public static Presentation Create(string s_Dir, Hashtable i_Replacements, params string[] s_Shapes)
		{
			PPPcreator i_Creator = new PPPcreator(s_Dir, false, Log);
			for (int t = 0; t < s_Shapes.Length; t++)
			{
				string s_Template = "t" + t + ".xml";
				File.WriteAllText(Path.Combine(s_Dir, s_Template), "<Root>" + s_Shapes[t] + "</Root>");
				i_Creator.InsertTemplateSlide(-1, null, s_Template, i_Replacements);
			}
			i_Creator.SavePresentation(Path.Combine(s_Dir, "out.ppt"));
			i_Creator.ClosePowerPoint();
			return Open(Path.Combine(s_Dir, "out.ppt"));
		}

		public static Presentation Open(string s_File)
		{
			return new ApplicationClass().Presentations.Open(s_File, MsoTriState.msoTrue, MsoTriState.msoFalse, MsoTriState.msoFalse);
		}

		public static string Text(Shape i_Shape)
		{
			return i_Shape.TextFrame.TextRange.Text;
		}
	}
}
