/*
 * Holds a game's name, its map, its playing players and its game objects.
 */
using System.Collections.Generic;
using ShareLib;

namespace Attackios
{
	public class GameInfo
	{
		public string name = "Unnamed game";
		public MapInfo map;
		public List<PlayingPlayerInfo> players;
		public List<GameObject> gameObjects;
	}
}
