/*
 * Runs the lobby. A 50 ms WinForms timer pumps the client, and once an AttackiosWorld appears
 * among the shared objects, this player is added to it and all players are listed with their ready
 * state. The Ready toggle flushes the local PlayerInfo. When every listed player is ready, the
 * timer stops and the game window starts with the same client, world and player object.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ShareLib;

namespace Attackios
{
    public partial class MatchmakingScreen : Form
    {
        ShareClient client;
        Timer networkTimer;

        AttackiosWorld world;
        /// <summary>
        /// One instance is used from start to finish: it joins world.players and is passed to
        /// GameWindow, so later changes flow through it.
        /// </summary>
        PlayerInfo myPlayerInfo = new PlayerInfo();


        public MatchmakingScreen(ShareClient client, string playerName)
        {
            InitializeComponent();
            this.client = client;
            networkTimer = new Timer();
            networkTimer.Tick += new EventHandler(networkTimer_Tick);
            networkTimer.Enabled = true;
            // 50 ms gives about 20 client updates a second while the lobby is open.
            networkTimer.Interval = 50;
            myPlayerInfo.name = playerName;
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(MatchmakingScreen_KeyDown);
            this.FormClosed += new FormClosedEventHandler(MatchmakingScreen_FormClosed);
        }

        void MatchmakingScreen_FormClosed(object sender, FormClosedEventArgs e)
        {
            networkTimer.Dispose();
        }

        void MatchmakingScreen_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) Close();
        }


        void networkTimer_Tick(object sender, EventArgs e)
        {
            client.Update();

            // Checking for null makes InitializeMatchmaking run only once, and the Any check makes
            // sure its First call finds a world.
            if (world == null)
                if (client.sharedObjects.Any(o=>o.obj is AttackiosWorld))
                    InitializeMatchmaking();
            if (world != null)
                UpdatePlayersList();

            // The game window takes over the client's updates on its own thread once everyone is
            // ready, so this timer stops first.
            if (world != null && world.players.Count > 0 && world.players.All(p => p.ready))
            {
                networkTimer.Enabled = false;
                GameWindow.StartGameWindow(client, world, myPlayerInfo);
            }
        }

        public void UpdatePlayersList()
        {
            // Rebuilt from world.players on every tick, so names and ready flags stay current.
            playersListBox.Items.Clear();
            foreach (var p in world.players)
            {
                string s = p.name;
                if (p.ready) s += ": Ready";
                playersListBox.Items.Add(s);
            }
        }

        public void InitializeMatchmaking()
        {
            world = (AttackiosWorld)client.sharedObjects.First(o=>o.obj is AttackiosWorld).obj;
            serverMessageLabel.Text = "Server message: " + world.ServerMessageOfTheDay;
            // Adds this player to the shared list, which the server owns and flushes, then flushes
            // the entry so other clients see it.
            world.players.Add(myPlayerInfo);
            client.Flush(myPlayerInfo);
        }


        private void readyCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Sends the new flag at once, which lets the other clients' ready check see it.
            myPlayerInfo.ready = readyCheckBox.Checked;
            client.Flush(myPlayerInfo);
        }
    }
}
