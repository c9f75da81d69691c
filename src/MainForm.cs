/*
 * Builds the main window, whose buttons drive PPPcreator and PPPanalyzer and whose log view
 * receives their messages. Create saves a presentation from chosen XML templates and keeps the
 * creator and file name, which Run then uses. Both analyze commands make their own analyzer and
 * close it when done. The check boxes and design text box are loaded from Settings.xml at start
 * and written back when the window closes.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;

namespace PowerPointCreator
{
	// The main window: a row of commands above the log view.
	public class MainForm : Form
	{
		LogView  mi_LogView           = new LogView();
		Button   btnCreate            = new Button();
		Button   btnAnalyze           = new Button();
		Button   btnRun               = new Button();
		Button   btnDefaults          = new Button();
		CheckBox checkDetailedLogging = new CheckBox();
		CheckBox checkShowWindow      = new CheckBox();
		TextBox  txtDesign            = new TextBox();

		PPPcreator mi_Creator;	// the creator that saved ms_Saved
		/// <summary>
		/// The path that the last successful Create saved. It is null until then, which is why Run
		/// starts disabled.
		/// </summary>
		string     ms_Saved;
		XML        mi_Settings;
		// The controls that the settings keep, with their defaults.
		Hashtable  mi_Controls  = new Hashtable();
		/// <summary>
		/// The settings file is found beside the running assembly, not in the working directory.
		/// </summary>
		string     ms_SettingsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Settings.xml");

		public MainForm()
		{
			Name = "MainForm";
			Text = "PowerPoint Creator";
			Size = new Size(900, 600);

			FlowLayoutPanel i_Bar = new FlowLayoutPanel();
			i_Bar.Dock     = DockStyle.Top;
			i_Bar.AutoSize = true;
			// AddControl hooks every Button to OnCommand, so the four buttons share one handler
			// that tells them apart by sender.
			AddControl(i_Bar, btnCreate, "btnCreate", "Create...");
			AddControl(i_Bar, btnAnalyze, "btnAnalyze", "Analyze...");
			AddControl(i_Bar, btnRun, "btnRun", "Run");
			AddControl(i_Bar, btnDefaults, "btnDefaults", "Analyze Defaults");
			AddControl(i_Bar, checkDetailedLogging, "checkDetailedLogging", "Detailed logging");
			AddControl(i_Bar, checkShowWindow, "checkShowWindow", "Show PowerPoint");
			// The label has no field and is only added to the bar.
			AddControl(i_Bar, new Label(), "lblDesign", "Design template:");
			AddControl(i_Bar, txtDesign, "txtDesign", "");
			txtDesign.Width = 150;
			// Run is for the presentation last saved.
			btnRun.Enabled = false;
			checkDetailedLogging.CheckedChanged += new EventHandler(OnDetailedLogging);

			mi_LogView.Dock = DockStyle.Fill;
			Controls.Add(mi_LogView);
			// The bar is added after the fill-docked log view, so it is docked first and the log
			// view fills only the space below it.
			Controls.Add(i_Bar);

			// The values are the defaults given to ReadCtrls. StartPosition is Manual when
			// ReadCtrls returns true, and CenterScreen otherwise.
			mi_Controls[this]                 = "";
			mi_Controls[checkDetailedLogging] = false;
			mi_Controls[checkShowWindow]      = false;
			mi_Controls[txtDesign]            = "";
			mi_Settings = File.Exists(ms_SettingsFile) ? new XML(ms_SettingsFile) : new XML();
			StartPosition = mi_Settings.ReadCtrls(Name, mi_Controls) ? FormStartPosition.Manual : FormStartPosition.CenterScreen;
		}

		void AddControl(FlowLayoutPanel i_Bar, Control i_Ctrl, string s_Name, string s_Text)
		{
			i_Ctrl.Name = s_Name;
			i_Ctrl.Text = s_Text;
			// A text box keeps its fixed width (set to 150 below) instead of sizing to its empty
			// text.
			if (!(i_Ctrl is TextBox)) i_Ctrl.AutoSize = true;
			if (i_Ctrl is Button) i_Ctrl.Click += new EventHandler(OnCommand);
			i_Bar.Controls.Add(i_Ctrl);
		}

		void OnDetailedLogging(object sender, EventArgs e)
		{
			Defaults.DetailedLogging = checkDetailedLogging.Checked;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Settings are written only here, so changes are kept only when the window closes.
			mi_Settings.WriteCtrls(Name, mi_Controls);
			mi_Settings.Save(ms_SettingsFile);
			base.OnFormClosed(e);
		}

		// Each command writes its error into the log, and the window stays.
		void OnCommand(object sender, EventArgs e)
		{
			try
			{
				if (sender == btnCreate) CreatePresentation();
				if (sender == btnAnalyze) AnalyzePresentation();
				// Run is enabled only after CreatePresentation has set both mi_Creator and
				// ms_Saved.
				if (sender == btnRun) mi_Creator.RunPresentation(ms_Saved);
				if (sender == btnDefaults)
				{
					PPPanalyzer i_Analyzer = new PPPanalyzer(mi_LogView);
					i_Analyzer.AnalyzeDefaults();
					i_Analyzer.ClosePowerPoint();
				}
			}
			catch (Exception ex)
			{
				// Only the message is logged, not the exception type or stack.
				mi_LogView.Write(LogView.eType.Error, ex.Message);
			}
		}

		// Inserts the chosen templates in their order into a new presentation and saves it.
		void CreatePresentation()
		{
			OpenFileDialog i_Open = new OpenFileDialog();
			i_Open.Filter      = "XML templates (*.xml)|*.xml";
			i_Open.Multiselect = true;
			// Cancelling either dialog returns before a creator is made, so the last saved
			// presentation and Run stay as they were.
			if (i_Open.ShowDialog(this) != DialogResult.OK) return;

			SaveFileDialog i_Save = new SaveFileDialog();
			i_Save.Filter = "Presentations (*.ppt)|*.ppt";
			if (i_Save.ShowDialog(this) != DialogResult.OK) return;

			// The folder of the first chosen template is given to the creator, and each template
			// is then passed by its full path in the order FileNames lists them.
			mi_Creator = new PPPcreator(Path.GetDirectoryName(i_Open.FileNames[0]), checkShowWindow.Checked, mi_LogView);
			foreach (string s_Template in i_Open.FileNames)
			{
				mi_Creator.InsertTemplateSlide(-1, txtDesign.Text, s_Template, null);
			}
			mi_Creator.SavePresentation(i_Save.FileName);
			mi_Creator.ClosePowerPoint();
			// These lines run only if saving and closing threw nothing, so a failed Create leaves
			// Run pointing at the previous file.
			ms_Saved = i_Save.FileName;
			btnRun.Enabled = true;
		}

		// Writes a template for each slide of the chosen presentation into .\Analyzer\.
		void AnalyzePresentation()
		{
			OpenFileDialog i_Open = new OpenFileDialog();
			i_Open.Filter = "Presentations (*.ppt)|*.ppt|All files (*.*)|*.*";
			if (i_Open.ShowDialog(this) != DialogResult.OK) return;

			PPPanalyzer i_Analyzer = new PPPanalyzer(mi_LogView);
			i_Analyzer.LoadPresentation(i_Open.FileName);
			i_Analyzer.AnalyzePresentation(null);
			i_Analyzer.ClosePowerPoint();
		}
	}
}
