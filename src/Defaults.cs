using System;
using System.Drawing;

namespace PowerPointCreator
{
    // The program's settings for the log view and the logging.
    public static class Defaults
    {
        public static Color LogColorBkground    = Color.White;
        public static bool  ShowTime            = true;
        public static bool  LogShowMilliseconds = false;
        // Set by the main window's check box; Trace lines are shown only while it is on.
        public static bool  DetailedLogging     = false;

        public static Color GetLogColor (LogView.eType e_Type)
        {
            switch (e_Type)
            {
                case LogView.eType.Error:     return Color.Red;
                case LogView.eType.Info:      return Color.Blue;
                case LogView.eType.Success:   return Color.Green;
                case LogView.eType.Transient: return Color.DarkOrange;
                case LogView.eType.Trace:     return Color.Gray;
                default:                      return Color.Black;
            }
        }
    }
}
