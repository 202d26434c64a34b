/*
 * Names a player and holds a position and angle marked for unreliable sharing.
 */
using ShareLib;
using MelsaTor;

namespace Attackios
{
	public class Player
	{
		public string name = "Unnamed player";

		[ShareContract(ShareType.Unreliable)]
		public Vector2 position = Vector2.ZERO;
		[ShareContract(ShareType.Unreliable)]
		public Angle1 angle = new Angle1(0);
	}
}
