/*
 * A read-only rich text box that shows a growing log in colour. Write moves each call onto the UI
 * thread, drops trace lines unless detailed logging is on, and passes the text to AppendLine.
 * AppendLine escapes the text into RTF paragraphs and adds them to ms_Rtf, which keeps the body of
 * all lines so far. UpdateRtf then rebuilds and assigns the whole document with BuildRtf. While
 * the left mouse button is held the assignment is skipped, and a 500 ms timer tries again from
 * ms_Rtf.
 */
using System;
using System.Text;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace PowerPointCreator
{
    public class LogView : RichTextBox
    {
        public enum eType
        {
            Normal,
            Error,
            Info,
            Success,
            Transient,
            Trace
        }

        /// <summary>
        /// Holds the RTF body of all non-transient lines. A new document is built from it on each
        /// update, so it must hold only escaped RTF.
        /// </summary>
        private StringBuilder ms_Rtf        = new StringBuilder(5000);
        private StringBuilder ms_ColorTable = new StringBuilder(1000);
        private StringBuilder ms_NewLine    = new StringBuilder(2000);

        /// <summary>
        /// A colour's position here plus one is its RTF colour index. ClearText empties both this
        /// list and ms_Rtf together, so the indices already in ms_Rtf always match the list.
        /// </summary>
        private ArrayList  mi_Colors = new ArrayList();

        private Timer   mi_Timer = new Timer();
        private delegate void delUpdateRtf(string s_Transient);
        public delegate void delWriteLog(eType e_Type, string s_Text);

        const int FALSE      = 0;
        const int TRUE       = 1;
        const int SB_BOTTOM  = 7;
        const int WM_SETREDRAW = 0x000B;
        const int WM_VSCROLL = 0x115;
        const int VK_LBUTTON = 0x01;

        [DllImport("user32.dll", CharSet=CharSet.Ansi)]
        private static extern int SendMessage(IntPtr h_Wnd, int message,
                                              int wParam, int lParam);

        [DllImport("user32.dll")]
        private static extern short GetAsyncKeyState(int s32_VirtualKey);

        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            ReadOnly   = true;
            BackColor  = Defaults.LogColorBkground;

            mi_Timer.Interval = 500;
            mi_Timer.Tick    += new EventHandler(OnTimerMouseStillDown);
        }

        /// <summary>
        /// Clearing the colours together with the body keeps the \cf numbers in the next lines
        /// matching a table rebuilt from scratch.
        /// </summary>
        public void ClearText()
        {
            Text = "";
            ms_Rtf.Length = 0;
            mi_Colors.Clear();
            
            Application.DoEvents();
        }

        private void AppendLine (string s_Text, int s32_Indent,
                                 Color c_Color, bool b_Transient)
        {
            if (!mi_Colors.Contains(c_Color))
            {
                mi_Colors.Add(c_Color);
            }

            // Index 0 of an RTF colour table is the default colour, from the leading ";" in
            // BuildRtf, so the first listed colour is \cf1.
            int s32_ColInd = mi_Colors.IndexOf(c_Color) + 1;

            ms_NewLine.Length = 0;

            foreach (string s_Line in s_Text.Split('\n'))
            {
                string s_Time = "";

                if (Defaults.ShowTime)
                {
                    DateTime i_Time = DateTime.Now;

                    s_Time = i_Time.DayOfWeek.ToString().Substring(0, 2) + " " +
                        i_Time.ToString("HH:mm:ss");

                    if (Defaults.LogShowMilliseconds)
                    {
                        s_Time += "." + i_Time.Millisecond.ToString("D3");
                    }

                    s_Time += "  ";
                }


                // \li is in twips, so each indent level is 300 twips; level 2 gives \li600.
                ms_NewLine.AppendFormat("\\li{0} \\cf{1} {2}",
                                        s32_Indent * 300, s32_ColInd, s_Time);

                foreach (char ch in s_Line)
                {
                    switch (ch)
                    {
                        case '\r':
                            continue;

                        case '\\':
                            ms_NewLine.Append("\\\\");
                            continue;

                        case '{':
                            ms_NewLine.Append("\\{");
                            continue;

                        case '}':
                            ms_NewLine.Append("\\}");
                            continue;

                        default:
                            if (ch < 128)
                            {
                                ms_NewLine.Append(ch);
                            }
                            else
                            {
                                ms_NewLine.AppendFormat("\\u{0}?", (uint) ch);
                            }
                            continue;
                    }
                }

                ms_NewLine.Append("\\par\\pard\r\n");
            }

            // A transient line is shown in this update only: it is passed on but never added to
            // ms_Rtf, so the next update no longer shows it.
            if (!b_Transient)
            {
                // Past 10,000,000 characters the whole stored log is dropped at once, not trimmed
                // from the front.
                if (ms_Rtf.Length > 10000000)
                {
                    // Keep length of log file below 10 MB.
                    ms_Rtf.Length = 0;
                }

                ms_Rtf.Append(ms_NewLine.ToString());
                ms_NewLine.Length = 0;
            }

            delUpdateRtf del = new delUpdateRtf(UpdateRtf);
            Invoke(del, new object[1] { ms_Rtf + ms_NewLine.ToString() });
        }

        private void UpdateRtf (string s_Content)
        {
            // The high bit of GetAsyncKeyState is set while the button is down. Stop followed by
            // Start restarts the full 500 ms wait, so the update waits until the button has been
            // released for a whole interval.
            if ((GetAsyncKeyState(VK_LBUTTON) & 0x8000) > 0)
            {
                // User pressed mouse button. Suppress the update for the
                // next 500 ms to allow e.g. text selection in log view.

                mi_Timer.Stop();
                mi_Timer.Start();

                return;
            }

            string s_Rtf = BuildRtf(Font, s_Content);

            // Redraw is turned off while the text is replaced and scrolled to the bottom, so the
            // box does not draw the top of the log in between.
            SendMessage(Handle, WM_SETREDRAW, FALSE, 0);

            Rtf = s_Rtf;

            SendMessage(Handle, WM_VSCROLL, SB_BOTTOM, 0);
            SendMessage(Handle, WM_SETREDRAW, TRUE, 0);

            Invalidate();
            Application.DoEvents();
        }

        private void OnTimerMouseStillDown (object sender, EventArgs e)
        {
            mi_Timer.Stop();

            // The retry builds from ms_Rtf alone, so a transient line that was skipped while the
            // button was held is not shown.
            UpdateRtf(ms_Rtf.ToString());
        }

        /// <summary>
        /// Builds a complete RTF document: one font, a colour table from mi_Colors, and s_Content
        /// as the body. \fs is in half-points, so a 9 pt font gives \fs18.
        /// </summary>
        public string BuildRtf (Font i_Font, string  s_Content)
        {
            ms_ColorTable.Length = 0;
            ms_ColorTable.Append("{\\colortbl;");

            foreach (Color c in mi_Colors)
            {
                ms_ColorTable.Append("\\red");   ms_ColorTable.Append(c.R);
                ms_ColorTable.Append("\\green"); ms_ColorTable.Append(c.G);
                ms_ColorTable.Append("\\blue");  ms_ColorTable.Append(c.B);
                ms_ColorTable.Append(";");
            }

            ms_ColorTable.Append("}\r\n");

            return "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fnil\\fcharset0 " + i_Font.Name +
                   ";}}\r\n" + ms_ColorTable +
                   "\\viewkind4\\uc1\\pard\\lang3082\\f0\\fs" + (int) (i_Font.Size * 2) + "\r\n" +
                   s_Content + "}\r\n";

        }

        public void Write (eType e_Type, string s_Text)
        {
            // A line from another thread is written on the UI thread, so no two writers and no
            // timer retry use the buffers and the colour list at once.
            if (InvokeRequired)
            {
                Invoke(new delWriteLog(Write), new object[] { e_Type, s_Text });
                return;
            }

            // A trace line that is skipped still pumps pending messages, so callers that log often
            // keep the window responsive either way.
            if (!Defaults.DetailedLogging && (e_Type == eType.Trace))
            {
                Application.DoEvents();
                return;
            }

            AppendLine(s_Text, 0, Defaults.GetLogColor(e_Type), false);
        }
    }
}
