/*
 * Names a map and keeps a private two-dimensional grid of integer tiles.
 */
namespace Attackios
{
	public class MapInfo
	{
		public string name = "Unnamed map";
		private int[,] tiles;
	}
}
