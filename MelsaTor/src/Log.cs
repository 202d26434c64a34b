/*
 * Keeps a per-instance log: each message text is appended to messages and then passed, with a
 * color, to any MessageAdded subscribers. The helper methods only choose the color: gray for
 * debug, black for normal messages and red for both error kinds.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.CompilerServices;
using System.Windows.Forms.VisualStyles;
using System.Drawing;

namespace MelsaTor
{
    public class Log
    {
        public List<string> messages = new List<string>();

        public event MessageAddedDelegate MessageAdded;

        public void LogMessage(Color color, string text)
        {
            // Only the text is stored; the color goes to subscribers alone.
            messages.Add(text);
            if (MessageAdded != null)
            {
                MessageAdded.Invoke(color, text);
            }
        }

        public void DebugMessage(string text)
        {
            LogMessage(Color.Gray, text);
        }

        public void LogMessage(string text)
        {
            LogMessage(Color.Black, text);
        }

        public void RecoverableError(string text)
        {
            LogMessage(Color.Red, text);
        }

        public void FatalError(string text)
        {
            LogMessage(Color.Red, text);
        }
    }
}
