// Stand-in for the XNA Framework 3.x, an engine and renderer that cannot be had here: only what
// Attackios' GameWindow and Input use. Game.Run runs Initialize (base.Initialize calls
// LoadContent), then Update and Draw at a fixed 1/60 s step until Exit, then UnloadContent.
// Nothing is drawn and camera matrices are identity; Content.Load gives blank placeholder assets;
// Keyboard, Mouse and GamePad are a device stand-in whose state a caller sets with SetState.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public enum PlayerIndex { One, Two, Three, Four }

    public class GameTime
    {
        public TimeSpan ElapsedGameTime { get; private set; }
        public TimeSpan TotalGameTime { get; private set; }

        public GameTime(TimeSpan total, TimeSpan elapsed)
        {
            TotalGameTime = total;
            ElapsedGameTime = elapsed;
        }
    }

    public class Game : IDisposable
    {
        static readonly TimeSpan Step = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        volatile bool exiting;

        public ContentManager Content { get; private set; }
        public GraphicsDevice GraphicsDevice { get; internal set; }
        public bool IsMouseVisible { get; set; }

        public Game()
        {
            Content = new ContentManager();
        }

        /// <summary>
        /// Each Update is followed by exactly one Draw, and a late frame simply skips the sleep.
        /// XNA's fixed-step loop, when running behind, instead calls Update several times before
        /// the next Draw.
        /// </summary>
        public void Run()
        {
            Initialize();
            var clock = Stopwatch.StartNew();
            var total = TimeSpan.Zero;
            while (!exiting)
            {
                total += Step;
                Update(new GameTime(total, Step));
                if (exiting)
                    break;
                Draw(new GameTime(total, Step));
                var wait = total - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
            UnloadContent();
        }

        public void Exit()
        {
            exiting = true;
        }

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }

        public void Dispose() { }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDevice GraphicsDevice { get; private set; }
        public bool PreferMultiSampling { get; set; }

        public GraphicsDeviceManager(Game game)
        {
            // The device exists as soon as this constructor returns. In XNA, GraphicsDevice stays
            // null until Game.Run creates the device, just before Initialize.
            game.GraphicsDevice = GraphicsDevice = new GraphicsDevice();
        }
    }

    public static class MathHelper
    {
        public const float PiOver2 = (float)(Math.PI / 2);
        public const float PiOver4 = (float)(Math.PI / 4);

        public static float ToRadians(float degrees)
        {
            return (float)(degrees * Math.PI / 180);
        }
    }

    public struct Vector2
    {
        public float X, Y;

        public static Vector2 Zero { get { return new Vector2(0, 0); } }

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator *(Vector2 a, float f) { return new Vector2(a.X * f, a.Y * f); }
        public static Vector2 operator /(Vector2 a, float f) { return new Vector2(a.X / f, a.Y / f); }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public static Vector3 Zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 One { get { return new Vector3(1, 1, 1); } }
        public static Vector3 Up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 Down { get { return new Vector3(0, -1, 0); } }

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }

        public void Normalize()
        {
            var length = (float)Math.Sqrt(X * X + Y * Y + Z * Z);
            X /= length;
            Y /= length;
            Z /= length;
        }

        public static Vector3 Normalize(Vector3 value) { value.Normalize(); return value; }
    }

    public struct Matrix
    {
        float[] m;

        public float this[int row, int col]
        {
            get { return m == null ? (row == col ? 1 : 0) : m[row * 4 + col]; }
            private set
            {
                if (m == null)
                    m = new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
                m[row * 4 + col] = value;
            }
        }

        /// <summary>
        /// A Matrix whose array was never set reads as identity, so new Matrix(), default(Matrix)
        /// and an unset field all act as identity here. In XNA a new Matrix is all zeros.
        /// </summary>
        public static Matrix Identity { get { return new Matrix(); } }

        public static Matrix CreateTranslation(float x, float y, float z)
        {
            var result = new Matrix();
            result[3, 0] = x;
            result[3, 1] = y;
            result[3, 2] = z;
            return result;
        }

        public static Matrix CreateTranslation(Vector3 position) { return CreateTranslation(position.X, position.Y, position.Z); }

        public static Matrix CreateScale(float scale)
        {
            var result = new Matrix();
            result[0, 0] = result[1, 1] = result[2, 2] = scale;
            return result;
        }

        public static Matrix CreateRotationX(float radians)
        {
            var result = new Matrix();
            result[1, 1] = result[2, 2] = (float)Math.Cos(radians);
            result[1, 2] = (float)Math.Sin(radians);
            result[2, 1] = -result[1, 2];
            return result;
        }

        // Nothing is rendered, so the camera matrices are identity.
        public static Matrix CreateLookAt(Vector3 position, Vector3 target, Vector3 up) { return Identity; }
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float near, float far) { return Identity; }
        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float near, float far) { return Identity; }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            var result = new Matrix();
            for (var row = 0; row < 4; row++)
                for (var col = 0; col < 4; col++)
                    result[row, col] = Enumerable.Range(0, 4).Sum(k => a[row, k] * b[k, col]);
            return result;
        }
    }

    public struct Color
    {
        public byte R, G, B, A;

        public Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
            A = 255;
        }

        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Wheat { get { return new Color(245, 222, 179); } }
        public static Color LightGreen { get { return new Color(144, 238, 144); } }
    }
}

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager
    {
        public string RootDirectory { get; set; }

        /// <summary>
        /// Blank placeholders: a model has one mesh with one BasicEffect.
        /// </summary>
        public T Load<T>(string assetName)
        {
            // RootDirectory and the asset name are ignored, and every call builds a fresh instance
            // through T's public parameterless constructor. XNA's ContentManager instead loads the
            // named file, caches it so repeated loads return the same object, and throws
            // ContentLoadException when the file is missing.
            return (T)Activator.CreateInstance(typeof(T));
        }
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public enum BufferUsage { None }
    public enum PrimitiveType { LineList, TriangleList }
    public enum FillMode { Solid }
    public enum SpriteEffects { None }

    public struct Viewport
    {
        public int Width;
        public int Height;
    }

    public class RenderState
    {
        public bool DepthBufferEnable { get; set; }
        public float PointSize { get; set; }
        public FillMode FillMode { get; set; }
    }

    public class GraphicsDevice
    {
        public Viewport Viewport = new Viewport { Width = 800, Height = 600 };
        public RenderState RenderState = new RenderState();

        public void Clear(Color color) { }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices, short[] indexData, int indexOffset, int primitiveCount) { }
    }

    public class SpriteFont
    {
        /// <summary>
        /// Every character is 8 by 16 pixels.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            return new Vector2(8 * text.Length, 16);
        }
    }

    public class SpriteBatch
    {
        public SpriteBatch(GraphicsDevice device) { }

        public void Begin() { }
        public void End() { }
        public void DrawString(SpriteFont font, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }
    }

    public class Texture2D { }

    public class Model
    {
        public List<ModelMesh> Meshes = new List<ModelMesh> { new ModelMesh() };
    }

    public class ModelMesh
    {
        public List<Effect> Effects = new List<Effect> { new BasicEffect(null, null) };

        public void Draw() { }
    }

    public class EffectPool { }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        public List<EffectPass> Passes = new List<EffectPass> { new EffectPass() };
    }

    public class Effect
    {
        public EffectTechnique CurrentTechnique = new EffectTechnique();

        public void Begin() { }
        public void End() { }
    }

    public class DirectionalLight
    {
        public bool Enabled { get; set; }
        public Vector3 Direction { get; set; }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool pool) { }

        public bool VertexColorEnabled { get; set; }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public DirectionalLight DirectionalLight0 = new DirectionalLight();
        public DirectionalLight DirectionalLight1 = new DirectionalLight();
        public DirectionalLight DirectionalLight2 = new DirectionalLight();

        public void EnableDefaultLighting() { }
    }

    public struct VertexElement { }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice device, VertexElement[] elements) { }
    }

    public struct VertexPositionColor
    {
        public static readonly VertexElement[] VertexElements = new VertexElement[0];
        public const int SizeInBytes = 16;

        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }
    }

    public class VertexBuffer
    {
        public VertexBuffer(GraphicsDevice device, int sizeInBytes, BufferUsage usage) { }

        public void SetData<T>(T[] data) { }
    }
}

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }

    public enum Keys
    {
        None = 0, Back = 8, Enter = 13, Escape = 27, Space = 32,
        Left = 37, Up = 38, Right = 39, Down = 40,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift = 160, RightShift = 161
    }

    public struct KeyboardState
    {
        readonly Keys[] pressed;

        public KeyboardState(params Keys[] keys)
        {
            pressed = keys;
        }

        public bool IsKeyDown(Keys key) { return GetPressedKeys().Contains(key); }
        public Keys[] GetPressedKeys() { return pressed ?? new Keys[0]; }
    }

    public struct MouseState
    {
        public int X { get; private set; }
        public int Y { get; private set; }
        public ButtonState LeftButton { get; private set; }

        public MouseState(int x, int y, ButtonState leftButton) : this()
        {
            X = x;
            Y = y;
            LeftButton = leftButton;
        }
    }

    public struct GamePadButtons
    {
        public ButtonState Back;
    }

    public struct GamePadState
    {
        public GamePadButtons Buttons;
    }

    public static class Keyboard
    {
        static KeyboardState state;
        public static KeyboardState GetState() { lock (typeof(Keyboard)) return state; }
        public static void SetState(KeyboardState newState) { lock (typeof(Keyboard)) state = newState; }
    }

    public static class Mouse
    {
        static MouseState state;
        public static MouseState GetState() { lock (typeof(Mouse)) return state; }
        public static void SetState(MouseState newState) { lock (typeof(Mouse)) state = newState; }
    }

    public static class GamePad
    {
        static GamePadState state;
        /// <summary>
        /// The index is ignored, so every player reads the one shared state. XNA returns a separate
        /// state for each controller.
        /// </summary>
        public static GamePadState GetState(PlayerIndex index) { lock (typeof(GamePad)) return state; }
        public static void SetState(GamePadState newState) { lock (typeof(GamePad)) state = newState; }
    }
}
