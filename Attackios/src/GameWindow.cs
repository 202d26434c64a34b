/*
 * Runs the match window on its own thread. Each Update pumps the ShareClient, moves the local
 * player with the arrow keys, fires lasers toward the mouse while energy allows, recharges energy,
 * flushes the player and edits the chat line. Draw renders the map and one ufo per live player
 * with a camera set so one world unit is one pixel at depth zero, then overlays names and chat,
 * then draws each live laser as a red line. Every position is offset by screenCenter, the local
 * player's position, so the view follows that player.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MelsaTor;
using System.Linq;
using ShareLib;
using System.Threading;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Attackios
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class GameWindow : Microsoft.Xna.Framework.Game
    {
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;
        private SpriteFont font;

        ShareClient client;

        Texture2D shipTexture;
        Model ufoModel;
        AttackiosWorld world;
        /// <summary>
        /// Same PlayerInfo instance the matchmaking screen added to world.players, so changes made
        /// here show up in that list.
        /// </summary>
        PlayerInfo myPlayer;

        MapInfo map;
        
        BasicEffect basicEffect;
        
        VertexDeclaration vertexDeclaration;
        VertexPositionColor[] pointList;
        VertexBuffer vertexBuffer;
        short[] lineListIndices;
        short[] lineStripIndices;
        short[] triangleListIndices;
        short[] triangleStripIndices;

        Matrix worldMatrix;
        Matrix viewMatrix;
        Matrix projectionMatrix;

        Model mapModel;

        public Input input;


        float RotationY = 0;
        float RotationX = 0;

        Matrix gameWorldRotation;

        /// <summary>
        /// Returns at once; the new thread owns the window for its whole life. The array order
        /// client, world, player must match the unpacking in StartMain.
        /// </summary>
        public static void StartGameWindow(ShareClient client, AttackiosWorld world, PlayerInfo myPlayerInfo)
        {
            Thread t = new Thread(new ParameterizedThreadStart(StartMain));
            t.Start(new object[] { client, world, myPlayerInfo });
        }

        /// <summary>
        /// Casts the array items back by position; Run blocks until the game exits, and then the
        /// using block disposes the window.
        /// </summary>
        public static void StartMain(object o)
        {            
            object[] os = o as object[];
            ShareClient client  = os[0] as ShareClient;
            AttackiosWorld world = os[1] as AttackiosWorld;
            PlayerInfo myPlayerInfo = os[2] as PlayerInfo;
            using (GameWindow game = new GameWindow(client,world, myPlayerInfo))
            {
                game.Run();
            }
        }




        #region vars
        int points = 8;
        /// <summary>
        /// World position of the local player, reset at the start of each Draw; Update maps the
        /// mouse with the value from the previous frame.
        /// </summary>
        Vector3 screenCenter = Vector3.Zero;

        /// <summary>
        /// Text being typed, built in Update from key presses and drawn at the bottom of the screen
        /// in Draw.
        /// </summary>
        public string currentChatMessage = "";

        #endregion

        Vector3 Position = Vector3.One;
        float Zoom = 2500.0f;

        public GameWindow(ShareClient client, AttackiosWorld world, PlayerInfo myPlayerInfo)
        {
            this.client = client;
            this.world = world;
            myPlayer = myPlayerInfo;
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Order matters: InitializeEffect copies the matrices that InitializeTransform sets, and
        /// the XNA base.Initialize call then runs LoadContent.
        /// </summary>
        protected override void Initialize()
        {
            IsMouseVisible = true;
            client.StatusChanged += new StatusChangedDelegate(client_StatusChanged);
            InitializeTransform();
            InitializeEffect();
            InitializePointList();
            InitializeLineList();
            input = new Input();
            base.Initialize();
        }
        private void InitializeTransform()
        {

            viewMatrix = Matrix.CreateLookAt(
                new Vector3(0.0f, 0.0f, 1.0f),
                Vector3.Zero,
                Vector3.Up
            );

            // Replaced by the perspective projection below; the values left in the fields are a 45
            // degree perspective and a camera 1000 units out on +Z.
            projectionMatrix = Matrix.CreateOrthographicOffCenter(
                0, GraphicsDevice.Viewport.Width,
                GraphicsDevice.Viewport.Height, 0,
                1.0f, 1000.0f);




            float fieldOfView = MathHelper.PiOver4;
            {
                {
                    float aspectRatio = (float)graphics.GraphicsDevice.Viewport.Width / (float)graphics.GraphicsDevice.Viewport.Height;
                    float near = 0.5f, far = 5000;
                    projectionMatrix = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, near, far);

                    viewMatrix = Matrix.CreateLookAt(new Vector3(0, 0, 1000), Vector3.Zero, Vector3.Up);

                    worldMatrix = Matrix.Identity;
                }
            }
        }
        private void InitializeEffect()
        {
            vertexDeclaration = new VertexDeclaration(GraphicsDevice, VertexPositionColor.VertexElements);
            basicEffect = new BasicEffect(GraphicsDevice, null);
            basicEffect.VertexColorEnabled = true;
            basicEffect.World = worldMatrix;
            basicEffect.View = viewMatrix;
            basicEffect.Projection = projectionMatrix;
        }
        private void InitializePointList()
        {
            vertexDeclaration = new VertexDeclaration(GraphicsDevice, VertexPositionColor.VertexElements);

            // With points = 8 the loop runs x = 0..3 and y = 0..1 and fills index x*2+y, so for
            // example x=2, y=1 gives index 5 at (200, 100, 100).
            pointList = new VertexPositionColor[points];

            //2 points up , 2 points right for each iteration
            for (int x = 0; x < points / 2; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    pointList[x * 2 + y] = new VertexPositionColor(new Vector3(x * 100, y * 100, 100), Color.White);
                }
            }

            // Moves the first vertex from (0, 0, 100) to the origin.
            pointList[0] = new VertexPositionColor(Vector3.Zero, Color.White);



            vertexBuffer = new VertexBuffer(GraphicsDevice, VertexPositionColor.SizeInBytes * pointList.Length, BufferUsage.None);
            vertexBuffer.SetData<VertexPositionColor>(pointList);
        }
        private void InitializeLineList()
        {
            // For 8 points this gives 14 indices forming the pairs (0,1), (1,2) up to (6,7), a
            // chain of 7 segments.
            lineListIndices = new short[points * 2 - 2];

            for (int i = 0; i < points - 1; i++)
            {
                lineListIndices[i * 2] = (short)(i);
                lineListIndices[(i * 2) + 1] = (short)(i + 1);
            }
        }

        /// <summary>
        /// Subscribed in Initialize; takes no action on status changes.
        /// </summary>
        void client_StatusChanged()
        {
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            font = Content.Load<SpriteFont>("Kooten");
            shipTexture = Content.Load<Texture2D>("Ship");
            ufoModel = Content.Load<Model>("ufo");
            mapModel = Content.Load<Model>("map");
        }

        protected override void UnloadContent()
        {
            // Closing the window also ends the connection.
            client.Disconnect("Player quit");
        }

        protected override void Update(GameTime gameTime)
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            //Network update
            client.Update();
            //Input update
            input.Update();

            //Game update
            if (!myPlayer.destroyed)
            {
                float speed = PlayerInfo.Speed;
                // Movement scales with frame time, so the speed in world units per second does not
                // depend on frame rate.
                float distance = (float)gameTime.ElapsedGameTime.TotalSeconds * speed;
                if (myPlayer != null)
                {
                    // Down adds to Y because Draw renders with +Y pointing down the screen.
                    if (input.IsKeyDown(Keys.Down)) myPlayer.position.Y += distance;
                    if (input.IsKeyDown(Keys.Left)) myPlayer.position.X -= distance;
                    if (input.IsKeyDown(Keys.Right)) myPlayer.position.X += distance;
                    if (input.IsKeyDown(Keys.Up)) myPlayer.position.Y -= distance;
                    if (input.IsKeyDown(Keys.Escape))
                    {
                        Exit();
                        // Returning here also skips the energy update, the flush and base.Update
                        // for this frame.
                        return;
                    }

                    MouseState mouseState = Mouse.GetState();
                    // Turns the mouse pixel into world coordinates by measuring it from the
                    // viewport centre and adding screenCenter. Example: mouse (500, 300) in an
                    // 800x600 view with screenCenter (1000, 2000) gives (1100, 2000).
                    MelsaTor.Vector2 mousePosition = new MelsaTor.Vector2(mouseState.X - graphics.GraphicsDevice.Viewport.Width / 2
                                                        + screenCenter.X, mouseState.Y - graphics.GraphicsDevice.Viewport.Height / 2 + screenCenter.Y);

                    // Energy must be strictly above the cost, so a shot never takes energy below
                    // zero.
                    if (input.LMBPressed && myPlayer.energy > PlayerInfo.CostToFireLaser)
                    {
                        LaserShot laserShot = new LaserShot();
                        laserShot.owner = myPlayer;
                        laserShot.createdTime = DateTime.Now;
                        laserShot.direction = new Angle1(mousePosition - myPlayer.position);
                        // Starts the beam outside the player's collision circle, offset by the
                        // radius plus three quarters of the laser length along the aim direction.
                        laserShot.startPosition = myPlayer.position + laserShot.direction.ToVector() * (PlayerInfo.CollisionRadius + LaserShot.Length * .75);
                        world.laserShots.Add(laserShot);
                        client.Flush(laserShot);

                        myPlayer.energy -= PlayerInfo.CostToFireLaser;
                    }

                    //recharge
                    myPlayer.energy += gameTime.ElapsedGameTime.TotalSeconds * (1 / PlayerInfo.TimeToRecharge);
                    if (myPlayer.energy > 1)
                        myPlayer.energy = 1;

                    client.Flush(myPlayer);

                    //chat
                    foreach (Keys key in input.GetPressedKeys())
                    {
                        if (key == Keys.Enter)
                        {
                            // Adds the line to world.chatMessages, the list that Draw reads; an
                            // empty line is added too.
                            world.chatMessages.Add(myPlayer.name + ":   " + currentChatMessage);
                            currentChatMessage = "";
                        }
                        else if (key == Keys.Back)
                        {
                            if(currentChatMessage.Length>0)
                                currentChatMessage = currentChatMessage.Substring(0, currentChatMessage.Length - 1);
                        }
                        else
                        {
                            char c = input.GetCorrespondingChar(key);
                            // A zero from GetCorrespondingChar means the key has no character, so
                            // it is skipped.
                            if(c!=0)
                                currentChatMessage += c;
                        }
                    }

                }
            }
            
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            graphics.PreferMultiSampling = true;

            // Every 2D and 3D position below is drawn relative to this point, which keeps the
            // local player at the centre of the screen.
            screenCenter = new MelsaTor.Vector3(myPlayer.position, 0).ToXnaVector();
            #region Draw 3d background
            // The assignment of effect.View and effect.Projection
            // are nearly identical to the code in the Model drawing code.
            float aspectRatio = (float)graphics.GraphicsDevice.Viewport.Width / (float)graphics.GraphicsDevice.Viewport.Height;
            float near = 5, far = 5000;
            float fieldOfView = MathHelper.PiOver2;

            Matrix projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, near, far);

            //get distance needed to view Height units with a fieldOfView of radians degrees
            float ydist = (1 / (float)Math.Tan(fieldOfView / 2));
            // With a 90 degree field of view tan(45) is 1, so dist is half the viewport height;
            // for a 600 pixel view the camera is 300 units away and sees 600 units of height at z
            // = 0, so one world unit is one pixel there.
            float dist = graphics.GraphicsDevice.Viewport.Height / ydist / 2;
            // The camera looks along +Z with Down as its up vector, so world +X points right and
            // +Y points down on screen, as in SpriteBatch coordinates.
            Matrix view = Matrix.CreateLookAt(new Vector3(0, 0, -dist), Vector3.Zero, Vector3.Down);
            //this works best with scale 5 to 10

            Matrix viewTransform = Matrix.CreateRotationX(MathHelper.ToRadians(-90)) * Matrix.CreateScale(7) *
                Matrix.CreateTranslation(-screenCenter);

            graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;

            foreach (ModelMesh mesh in mapModel.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.DirectionalLight0.Enabled = true; // enable each light individually
                    effect.DirectionalLight1.Enabled = true; // enable each light individually
                    effect.DirectionalLight1.Direction = new Vector3(0.3f, 0.3f, 0.6f); // range is 0 to 1 for each axis
                    Vector3 dir = effect.DirectionalLight1.Direction;
                    // BasicEffect lights expect unit directions; (0.3, 0.3, 0.6) has length about
                    // 0.735 and becomes about (0.408, 0.408, 0.816).
                    dir.Normalize();
                    effect.DirectionalLight1.Direction = dir;
                    effect.DirectionalLight2.Enabled = true; // enable each light individually
                    effect.View = view;
                    effect.Projection = projection;
                    // The map is scaled by 10 and shifted opposite to the player, so it scrolls as
                    // the player moves.
                    effect.World = Matrix.CreateScale(10) * Matrix.CreateTranslation(-screenCenter);
                }
                mesh.Draw();
            }
            #endregion
            #region draw 2d
            #region draw player names 2d
            // SpriteBatch queues text until End, so names drawn here appear on top of the ship
            // meshes, which draw at once.
            spriteBatch.Begin();
            foreach (PlayerInfo player in world.players)
            {
                if (!player.destroyed)
                {
                    #region draw ship
                    foreach (ModelMesh mesh in ufoModel.Meshes)
                    {
                        foreach (BasicEffect effect in mesh.Effects)
                        {
                            effect.EnableDefaultLighting();
                            effect.DirectionalLight0.Enabled = true; // enable each light individually
                            effect.DirectionalLight1.Enabled = true; // enable each light individually
                            effect.DirectionalLight1.Direction = new Vector3(0.3f, 0.3f, 0.6f); // range is 0 to 1 for each axis
                            Vector3 dir = effect.DirectionalLight1.Direction;
                            dir.Normalize();
                            effect.DirectionalLight1.Direction = dir;
                            effect.DirectionalLight2.Enabled = true; // enable each light individually
                            effect.View = view;
                            effect.Projection = projection;
                            // The net offset is player.position minus screenCenter, so the local
                            // player's ship sits at the centre.
                            effect.World = viewTransform * Matrix.CreateTranslation((float)player.position.X, (float)player.position.Y, 0);
                        }
                        mesh.Draw();

                        #region draw name
                        string s = player.name;
                        Vector2 fontOrigin = font.MeasureString(s) / 2;

                        // Same offset as the ship, moved to pixel space by adding half the
                        // viewport and placed 30 pixels below the ship.
                        Vector2 playerDrawPos = new Vector2(-screenCenter.X + (float)player.position.X + graphics.GraphicsDevice.Viewport.Width / 2, -screenCenter.Y + (float)player.position.Y + graphics.GraphicsDevice.Viewport.Height / 2 + 30);
                        spriteBatch.DrawString(font, s, playerDrawPos, Color.Wheat,
                            0, fontOrigin, 1.0f, SpriteEffects.None, 0.5f);
                        #endregion
                    }
                    #endregion
                }
            }
            #endregion
            #region draw chat messages
            int messagesDrawn = 0;
            // Walks back from the newest message over at most five. With 7 messages, j is 5 and i
            // goes from 6 down to 2.
            for (int j = Math.Min(world.chatMessages.Count, 5), i = world.chatMessages.Count - 1; i >= world.chatMessages.Count - j; i--)
            {
                string s = world.chatMessages[i];
                Vector2 fontOrigin = font.MeasureString(s) / 2;
                // The row is j - messagesDrawn - 1, so the newest message lands on the bottom row
                // and the oldest on row 0; rows are spaced about 1.075 text heights apart, since
                // fontOrigin.Y is half the text height.
                Vector2 playerDrawPos = new Vector2(10, fontOrigin.Y + (j - messagesDrawn - 1) * fontOrigin.Y * 2.15f);
                spriteBatch.DrawString(font, s, playerDrawPos, Color.LightGreen, 
                    0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
                messagesDrawn++;
            }
            #endregion
            #region draw chat message bar
            string chatString = currentChatMessage;
            Vector2 chatStringOrigin = font.MeasureString(chatString) / 2;
            Vector2 chatStringDrawPosition = new Vector2(10, GraphicsDevice.Viewport.Height - chatStringOrigin.Y * 2.5f);
            spriteBatch.DrawString(font, chatString, chatStringDrawPosition, Color.Wheat,
                0, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);
            #endregion
            messagesDrawn++;
            spriteBatch.End();
            #endregion
            #region draw lasers
            basicEffect.VertexColorEnabled = true;
            basicEffect.EnableDefaultLighting();
            basicEffect.DirectionalLight0.Enabled = true; // enable each light individually
            basicEffect.DirectionalLight1.Enabled = true; // enable each light individually
            basicEffect.DirectionalLight1.Direction = new Vector3(0.3f, 0.3f, 0.6f); // range is 0 to 1 for each axis
            basicEffect.DirectionalLight1.Direction = Vector3.Normalize(basicEffect.DirectionalLight1.Direction);
            basicEffect.DirectionalLight2.Enabled = true; // enable each light individually
            basicEffect.View = view;
            basicEffect.Projection = projection;
            basicEffect.World = Matrix.Identity;

            basicEffect.Begin();

            foreach (LaserShot laserShot in world.laserShots)
            {
                if (!laserShot.destroyed)
                {
                    // Local arrays, separate from the fields with the same names.
                    VertexPositionColor[] pointList = new VertexPositionColor[2];
                    
                    // The head position comes from wall clock time since creation. A shot 0.5 s
                    // old is 0.5 * LaserShot.Speed units along its direction from startPosition,
                    // and the tail is LaserShot.Length behind it.
                    Microsoft.Xna.Framework.Vector2 startPos = (laserShot.startPosition + laserShot.direction.ToVector() * (DateTime.Now - laserShot.createdTime).TotalSeconds * LaserShot.Speed).ToXnaVector();
                    Microsoft.Xna.Framework.Vector2 endPos = startPos - laserShot.direction.ToVector().ToXnaVector() * LaserShot.Length;

                    // Subtracting screenCenter with an identity World puts the line in the same
                    // pixel-aligned space as the ships.
                    pointList[0] = new VertexPositionColor(new Vector3(-screenCenter.X + startPos.X, -screenCenter.Y + startPos.Y, 0), Color.Red);
                    pointList[1] = new VertexPositionColor(new Vector3(-screenCenter.X + endPos.X, -screenCenter.Y + endPos.Y, 0), Color.Red);

                    short[] lineListIndices = { 0, 1 };

                    graphics.GraphicsDevice.RenderState.PointSize = 10;
                    foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
                    {
                        pass.Begin();
                        // Draws one line from the two vertices through indices 0 and 1.
                        GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.LineList, pointList, 0, 2, lineListIndices, 0, 1);
                        graphics.GraphicsDevice.RenderState.FillMode = FillMode.Solid;
                        pass.End();
                    }
                }
            }
            basicEffect.End();
            #endregion
            base.Draw(gameTime);
        }

        private void DrawHud()
        {
            GraphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, pointList, 0, points, lineListIndices, 0, 7);
        }
    }
}
