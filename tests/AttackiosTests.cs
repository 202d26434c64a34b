using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Attackios;
using MelsaTor;
using Microsoft.Xna.Framework.Input;
using ShareLib;
using Xunit;
using static Tests.ShareLibTests;
using XnaKeys = Microsoft.Xna.Framework.Input.Keys;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace Tests
{
    public class AttackiosTests
    {
        static AttackiosWorld World(ShareViewer viewer)
        {
            return Shared<AttackiosWorld>(viewer);
        }

        static PlayerInfo Named(ShareViewer viewer, string name)
        {
            return World(viewer).players.FirstOrDefault(p => p.name == name);
        }

        /// <summary>
        /// Joins as a player the way the matchmaking window does.
        /// </summary>
        static PlayerInfo JoinAsPlayer(ShareServer server, AttackiosGame game, ShareClient client, string name, Vector2 position)
        {
            Pump(() => World(client) != null, () => Program.ServerTick(server, game), client.Update);
            var player = new PlayerInfo { name = name, position = position };
            World(client).players.Add(player);
            client.Flush(player);
            Pump(() => Named(server, name) != null && Named(client, name) == player, () => Program.ServerTick(server, game), client.Update);
            return player;
        }

        [Fact]
        public void ServerRulesTurnLaserShotsIntoDamage()
        {
            var game = new AttackiosGame();
            var server = Program.StartServer(game, 16711);
            var client = Join(server, 16711);
            var world = game.world;
            var shooter = new PlayerInfo { name = "shooter", position = new Vector2(90, 0) };
            var target = new PlayerInfo { name = "target", position = new Vector2(100, 0) };
            world.players.Add(shooter);
            world.players.Add(target);
            Func<Vector2, LaserShot> fire = at => new LaserShot { owner = shooter, startPosition = at, direction = new Angle1(0), createdTime = DateTime.Now };

            var far = fire(new Vector2(0, 300));
            var hit = fire(new Vector2(95, 0));
            world.laserShots.Add(far);
            world.laserShots.Add(hit);
            Program.ServerTick(server, game);
            Program.ServerTick(server, game);
            Assert.Equal(0.8, target.health, 9);
            Assert.Equal(1, shooter.health);
            Assert.True(hit.destroyed);
            Assert.False(far.destroyed);
            Pump(() => World(client) != null && World(client).players.Count == 2 && Named(client, "target").health < 1, server.Update, client.Update);

            // Five hits of .2 destroy a player at full health
            for (var i = 0; i < 4; i++)
            {
                world.laserShots.Add(fire(new Vector2(95, 0)));
                Program.ServerTick(server, game);
            }
            Assert.True(target.destroyed);
            Assert.Equal(0, target.health);
            var ignored = fire(new Vector2(95, 0));
            world.laserShots.Add(ignored);
            Program.ServerTick(server, game);
            Assert.False(ignored.destroyed);
        }

        [Fact]
        public void MatchmakingListsPlayersAndStartsTheGameWhenAllAreReady()
        {
            var game = new AttackiosGame();
            var server = Program.StartServer(game, 16712);
            ConnectedClient left = null;
            string why = null;
            server.ClientDisconnected += (c, reason) => { left = c; why = reason; };
            var annClient = new ShareClient();
            annClient.Connect(16712);
            MatchmakingScreen screen = null;
            var ui = new Thread(() => { screen = new MatchmakingScreen(annClient, "Ann"); Application.Run(screen); });
            ui.Start();
            var bobClient = new ShareClient();
            bobClient.Connect(16712);
            var bob = JoinAsPlayer(server, game, bobClient, "Bob", Vector2.ZERO);
            Func<string[]> listed = () => (string[])screen.Invoke(new Func<string[]>(() =>
                ((ListBox)screen.Controls["playersListBox"]).Items.Cast<string>().OrderBy(s => s).ToArray()));
            Action serverTick = () => Program.ServerTick(server, game);

            Pump(() => screen != null && screen.IsHandleCreated && listed().SequenceEqual(new[] { "Ann", "Bob" }), serverTick, bobClient.Update);
            Assert.Equal("Server message: Welcome to Attackios!", screen.Invoke(new Func<string>(() => screen.Controls["serverMessageLabel"].Text)));
            screen.Invoke(new Action(() => ((CheckBox)screen.Controls["readyCheckBox"]).Checked = true));
            Pump(() => Named(server, "Ann").ready && listed().Contains("Ann: Ready"), serverTick, bobClient.Update);

            Keyboard.SetState(new KeyboardState(XnaKeys.Escape));
            try
            {
                Thread.Sleep(100);
                Assert.Null(left);
                bob.ready = true;
                bobClient.Flush(bob);
                Pump(() => left != null, serverTick, bobClient.Update);
                Assert.Equal(annClient.myClientId, left.clientId);
                Assert.Equal("Player quit", why);
            }
            finally
            {
                Keyboard.SetState(new KeyboardState());
            }

            screen.Invoke(new Action(() => typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(screen, new object[] { new KeyEventArgs(System.Windows.Forms.Keys.Escape) })));
            Assert.True(ui.Join(5000));
        }

        [Fact]
        public void GameWindowMovesFiresChatsAndExits()
        {
            var game = new AttackiosGame();
            var server = Program.StartServer(game, 16713);
            ConnectedClient left = null;
            server.ClientDisconnected += (c, reason) => left = c;
            var annClient = Join(server, 16713);
            var bobClient = Join(server, 16713, annClient.Update);
            var ann = JoinAsPlayer(server, game, annClient, "Ann", Vector2.ZERO);
            JoinAsPlayer(server, game, bobClient, "Bob", new Vector2(200, 0));
            Action[] others = { () => Program.ServerTick(server, game), bobClient.Update };
            Action<int, int, ButtonState> mouse = (x, y, button) => { Mouse.SetState(new MouseState(x, y, button)); Thread.Sleep(40); };
            Action<XnaKeys[]> type = keys => { foreach (var key in keys) { Keyboard.SetState(new KeyboardState(key)); Thread.Sleep(40); Keyboard.SetState(new KeyboardState()); Thread.Sleep(40); } };

            GameWindow.StartGameWindow(annClient, World(annClient), ann);
            try
            {
                Keyboard.SetState(new KeyboardState(XnaKeys.Right));
                Pump(() => Named(server, "Ann").position.X > 5, others);
                Keyboard.SetState(new KeyboardState());
                Thread.Sleep(40);

                int x = 400 + (int)(200 - ann.position.X), y = 300 - (int)ann.position.Y;
                mouse(x, y, ButtonState.Released);
                mouse(x, y, ButtonState.Pressed);
                Pump(() => Named(bobClient, "Bob").health < 1, others);
                var lowest = ann.energy;
                for (var i = 0; i < 8; i++)
                {
                    mouse(x, y, ButtonState.Released);
                    mouse(x, y, ButtonState.Pressed);
                    lowest = Math.Min(lowest, ann.energy);
                }
                Assert.InRange(lowest, 0, 0.4);
                Pump(() => ann.energy == 1, others);

                type(new[] { XnaKeys.H, XnaKeys.I, XnaKeys.X, XnaKeys.Back, XnaKeys.Enter, XnaKeys.Left });
                Pump(() => World(server).chatMessages.Contains("Ann:   hi"), others);

                Keyboard.SetState(new KeyboardState(XnaKeys.Escape));
                Pump(() => left != null && left.clientId == annClient.myClientId, others);
            }
            finally
            {
                Keyboard.SetState(new KeyboardState());
                Mouse.SetState(new MouseState());
            }
        }
    }
}
