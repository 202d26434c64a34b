/*
 * In-game player state, with team defaulting to -1 and health to 100.
 */
using MelsaTor;

namespace Attackios
{
	public class PlayingPlayerInfo
	{
		public string name = "Unnamed player";
		public Vector2 position;
		public int team = -1;
		public int health = 100;
	}
}
