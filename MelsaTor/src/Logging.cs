/*
 * Static counterpart of Log: one message list and one event are shared by every caller in the
 * process, with the same color mapping of gray for debug, black for normal and red for errors.
 * Each text is stored and then forwarded with its color to MessageAdded subscribers.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.CompilerServices;
using System.Windows.Forms.VisualStyles;
using System.Drawing;

namespace MelsaTor
{
    public class Logging
    {
        public static List<string> messages = new List<string>();

        public static event MessageAddedDelegate MessageAdded;

        public static void LogMessage(Color color, string text)
        {
            messages.Add(text);
            // A null event means nobody has subscribed; the message is still recorded.
            if (MessageAdded != null)
            {
                MessageAdded.Invoke(color, text);
            }
        }

        public static void DebugMessage(string text)
        {
            LogMessage(Color.Gray, text);
        }

        public static void LogMessage(string text)
        {
            LogMessage(Color.Black, text);
        }

        public static void RecoverableError(string text)
        {
            LogMessage(Color.Red, text);
        }

        public static void FatalError(string text)
        {
            LogMessage(Color.Red, text);
        }
    }
}
