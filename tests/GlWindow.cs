using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;
using Tao.OpenGl;
using Tao.Sdl;
using Xunit;

// Test classes run one after another: the network tests bind ports one at a time, and SDL here and
// Windows Forms in the game's tests open the display one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One SDL OpenGL window for the whole test run; its context belongs to one thread, so every
    /// drawing test runs there.
    /// </summary>
    static class GlWindow
    {
        public const int Size = 64;
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static GlWindow()
        {
            var thread = new Thread(() =>
            {
                Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO);
                Sdl.SDL_SetVideoMode(Size, Size, 32, Sdl.SDL_OPENGL);
                foreach (var action in work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Clears the frame to black with a Y-down pixel projection, then runs draw.
        /// </summary>
        public static void Run(Action draw)
        {
            Exception error = null;
            var done = new ManualResetEvent(false);
            work.Add(() =>
            {
                try
                {
                    Gl.glMatrixMode(Gl.GL_PROJECTION);
                    Gl.glLoadIdentity();
                    Gl.glOrtho(0, Size, Size, 0, -100, 100);
                    Gl.glMatrixMode(Gl.GL_MODELVIEW);
                    Gl.glLoadIdentity();
                    Gl.glEnable(Gl.GL_LIGHT0);
                    Gl.glClearColor(0, 0, 0, 1);
                    Gl.glClear(Gl.GL_COLOR_BUFFER_BIT);
                    draw();
                }
                catch (Exception e)
                {
                    error = e;
                }
                done.Set();
            });
            done.WaitOne();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static bool Drawn(int x, int y)
        {
            var pixel = new byte[4];
            Gl.glReadPixels(x, Size - 1 - y, 1, 1, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, pixel);
            return pixel[0] + pixel[1] + pixel[2] > 0;
        }
    }
}
