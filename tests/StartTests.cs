/*
 * Checks the Windows parts: MainForm storing its settings in Settings.xml next to the assembly
 * when it closes and restoring them on the next start; LogView colouring, filtering, escaping and
 * time-stamping its lines; and the XML settings class reading typed values and saving and
 * restoring controls. Several tests change static Defaults flags and reset them in finally blocks
 * so that other tests see the usual values.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using PowerPointCreator;
using Xunit;

namespace PowerPointCreator.Tests
{
	public class StartTests
	{
		static Control Find(Form i_Form, string s_Name)
		{
			// Searches all child controls recursively by name and takes the first match; it throws
			// if nothing matches.
			return i_Form.Controls.Find(s_Name, true)[0];
		}

		[Fact]
		public void MainWindowSavesItsSettingsOnCloseAndRestoresThemAtTheNextStart()
		{
			string s_File = Path.Combine(Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "Settings.xml");
			// Deleting the file first makes the first window start from default settings.
			File.Delete(s_File);
			MainForm i_Form = new MainForm();
			i_Form.Show();
			((CheckBox)Find(i_Form, "checkDetailedLogging")).Checked = true;
			// The checkbox sets the static flag immediately, not only when the form closes.
			Assert.True(Defaults.DetailedLogging);
			((CheckBox)Find(i_Form, "checkShowWindow")).Checked = true;
			Find(i_Form, "txtDesign").Text = "Blue.pot";
			i_Form.Bounds = new Rectangle(33, 44, 700, 500);
			i_Form.Close();
			// Cleared so that the later assert proves the value was restored from Settings.xml.
			Defaults.DetailedLogging = false;

			i_Form = new MainForm();
			i_Form.Show();
			try
			{
				Assert.True(((CheckBox)Find(i_Form, "checkDetailedLogging")).Checked);
				Assert.True(Defaults.DetailedLogging);
				Assert.True(((CheckBox)Find(i_Form, "checkShowWindow")).Checked);
				Assert.Equal("Blue.pot", Find(i_Form, "txtDesign").Text);
				Assert.Equal(new Rectangle(33, 44, 700, 500), i_Form.Bounds);
			}
			finally
			{
				i_Form.Close();
				Defaults.DetailedLogging = false;
				File.Delete(s_File);
			}
		}

		static Color ColorOf(LogView i_Log, string s_Text)
		{
			// Selects the text's first occurrence so that SelectionColor reports the colour it was
			// written in.
			i_Log.Select(i_Log.Text.IndexOf(s_Text), s_Text.Length);
			return i_Log.SelectionColor;
		}

		[Fact]
		public void LogViewColoursEachLineType_AndShowsTraceLinesOnlyWithDetailedLogging()
		{
			LogView i_Log = Helpers.Log;
			i_Log.ClearText();
			// With ShowTime off no time stamp is added, so the text can be compared exactly.
			Defaults.ShowTime = false;
			try
			{
				i_Log.Write(LogView.eType.Error, "bad");
				i_Log.Write(LogView.eType.Success, "good");
				i_Log.Write(LogView.eType.Info, "info");
				// Trace lines are dropped while DetailedLogging is off; the next one is kept once
				// it is on.
				i_Log.Write(LogView.eType.Trace, "hidden");
				Defaults.DetailedLogging = true;
				i_Log.Write(LogView.eType.Trace, "shown");
				Assert.Equal("bad\ngood\ninfo\nshown", i_Log.Text.Trim());
				Assert.Equal(Color.Red.ToArgb(), ColorOf(i_Log, "bad").ToArgb());
				Assert.Equal(Color.Green.ToArgb(), ColorOf(i_Log, "good").ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), ColorOf(i_Log, "info").ToArgb());
				Assert.Equal(Color.Gray.ToArgb(), ColorOf(i_Log, "shown").ToArgb());
			}
			finally
			{
				Defaults.ShowTime = true;
				Defaults.DetailedLogging = false;
			}
		}

		[Fact]
		public void LogViewEscapesRtfCharacters_StampsTheTime_AndClears()
		{
			LogView i_Log = Helpers.Log;
			// ClearText must remove earlier output, including "old".
			i_Log.Write(LogView.eType.Normal, "old");
			i_Log.ClearText();
			Assert.Equal("", i_Log.Text);
			Defaults.LogShowMilliseconds = true;
			try
			{
				// Backslash and braces have a special meaning in RTF, and ü and € are outside
				// ASCII; all must come back unchanged in Text.
				i_Log.Write(LogView.eType.Normal, "a\\b {c} \u00fc\u20ac");
			}
			finally
			{
				Defaults.LogShowMilliseconds = false;
			}
			// Expected form: two word characters, a time with milliseconds, two spaces, then the
			// message exactly as written.
			Assert.Matches(new Regex("^\\w\\w \\d\\d:\\d\\d:\\d\\d\\.\\d\\d\\d  a\\\\b \\{c\\} \u00fc\u20ac$"), i_Log.Text.Trim());
		}

		[Fact]
		public void SettingsReadTypedValuesByPath_WithDefaultsForMissingOrBadValues()
		{
			// Without a file the settings start empty, and Write creates the path elements it
			// needs.
			XML x_Settings = new XML();
			x_Settings.Write("Window/Title", "Hello");
			x_Settings.Write("Window/Count", 5);
			x_Settings.Write("Window/Bad", "5x");
			x_Settings.Write("Window/On", true);
			string s_File = Path.Combine(Helpers.NewFolder(), "Settings.xml");
			x_Settings.Save(s_File);

			x_Settings = new XML(s_File);
			Assert.Equal("Hello", x_Settings.Read("Window/Title", "none"));
			Assert.Equal("none", x_Settings.Read("Window/Missing", "none"));
			Assert.Equal(5, x_Settings.Read("Window/Count", 0));
			// "5x" is not an int, so the default 7 is returned, just as for a missing key; the
			// type of the default decides how the stored text is parsed.
			Assert.Equal(7, x_Settings.Read("Window/Bad", 7));
			Assert.Equal(7, x_Settings.Read("Window/Missing", 7));
			Assert.True(x_Settings.Read("Window/On", false));
			// A value that is not a bool also gives the default.
			Assert.False(x_Settings.Read("Window/Title", true));
			Assert.True(x_Settings.Read("Window/Missing", true));
		}

		[Fact]
		public void SettingsKeepAComboBoxAndASplitter_AndNothingIsWrittenWhileTheyAreRead()
		{
			Form i_Form = new Form();
			Panel i_Panel = new Panel();
			i_Panel.Dock = DockStyle.Left;
			Splitter i_Splitter = new Splitter();
			i_Splitter.Name = "splitMain";
			i_Splitter.Dock = DockStyle.Left;
			ComboBox i_Combo = new ComboBox();
			i_Combo.Name = "comboKind";
			i_Combo.Items.AddRange(new object[] { "A", "B" });
			i_Combo.Dock = DockStyle.Fill;
			i_Form.Controls.AddRange(new Control[] { i_Combo, i_Splitter, i_Panel });
			i_Form.Show();
			XML x_Settings = new XML();
			Hashtable i_Controls = new Hashtable();
			// Each control maps to its default value; the combo is stored under its name without
			// the "combo" prefix, as Form/Kind.
			i_Controls[i_Combo] = "A";
			i_Controls[i_Splitter] = 0;
			try
			{
				i_Splitter.SplitPosition = 120;
				i_Combo.SelectedIndex = 1;
				x_Settings.WriteCtrls("Form", i_Controls);
				Assert.Equal("B", x_Settings.Read("Form/Kind", ""));

				i_Splitter.SplitPosition = 50;
				i_Combo.SelectedIndex = 0;
				// The handler writes while the combo is being restored; the "no" result below
				// shows that ReadCtrls suppresses writes while it sets the controls.
				i_Combo.SelectedIndexChanged += delegate
				{
					x_Settings.Write("Changed", "yes");
					x_Settings.WriteCtrls("Form", i_Controls);
				};
				x_Settings.ReadCtrls("Form", i_Controls);
				// Both controls get back their stored values, 120 and B, replacing the 50 and A
				// set just before.
				Assert.Equal(120, i_Splitter.SplitPosition);
				Assert.Equal("B", i_Combo.Text);
				Assert.Equal("no", x_Settings.Read("Changed", "no"));
			}
			finally
			{
				i_Form.Close();
			}
		}
	}
}
