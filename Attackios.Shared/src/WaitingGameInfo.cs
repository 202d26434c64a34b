/*
 * Pairs a game's name with the list of players waiting in it.
 */
using System.Collections.Generic;
using ShareLib;

namespace Attackios
{
	public class WaitingGameInfo
	{
		public string name = "Unnamed game";
		public List<WaitingPlayerInfo> players;
	}
}
