using System.Linq;
using Microsoft.Xna.Framework.Input;

namespace Attackios
{
    /// <summary>
    /// Keyboard and mouse state of this frame, compared with the last one.
    /// </summary>
    public class Input
    {
        KeyboardState keyboard, lastKeyboard;
        MouseState mouse, lastMouse;

        public void Update()
        {
            lastKeyboard = keyboard;
            keyboard = Keyboard.GetState();
            lastMouse = mouse;
            mouse = Mouse.GetState();
        }

        public bool IsKeyDown(Keys key)
        {
            return keyboard.IsKeyDown(key);
        }

        /// <summary>
        /// True only on the frame the left button goes down.
        /// </summary>
        public bool LMBPressed
        {
            get { return mouse.LeftButton == ButtonState.Pressed && lastMouse.LeftButton == ButtonState.Released; }
        }

        /// <summary>
        /// The keys that went down this frame.
        /// </summary>
        public Keys[] GetPressedKeys()
        {
            return keyboard.GetPressedKeys().Where(k => !lastKeyboard.IsKeyDown(k)).ToArray();
        }

        /// <summary>
        /// The text a key types: letters (capital with Shift), digits and space; 0 for the others.
        /// </summary>
        public char GetCorrespondingChar(Keys key)
        {
            if (key >= Keys.A && key <= Keys.Z)
                return (char)((IsKeyDown(Keys.LeftShift) || IsKeyDown(Keys.RightShift) ? 'A' : 'a') + (key - Keys.A));
            if (key >= Keys.D0 && key <= Keys.D9)
                return (char)('0' + (key - Keys.D0));
            if (key == Keys.Space)
                return ' ';
            return (char)0;
        }
    }
}
