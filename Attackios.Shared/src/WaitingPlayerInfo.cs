namespace Attackios
{
	public class WaitingPlayerInfo
	{
		/// <summary>
		/// Holds a reference, not a copy.
		/// </summary>
		public PlayerInfo player; //This is the same player info that is stored globally. So, any updates to the player info will be available here.
		public bool ready;
		public int team = -1;
	}
}
