using MelsaTor;
using ShareLib;

namespace Attackios
{
	public class PlayerInfo
	{
		public static float Speed = 50;//how many pixels a player travels in a second
		public static double CostToFireLaser = .2;//how much laser energy to use when firing a shot
		public static double TimeToRecharge = 4;//how many seconds to go from 0 to 1 energy
		public static double CollisionRadius = 20;//if some object is withing this many pixels of a player, then they collide

		public string name = "Unnamed player";
		/// <summary>
		/// Position and angle change every frame, so a lost update is simply replaced by the next
		/// one.
		/// </summary>
		[ShareContract(ShareType.Unreliable)]
		public Vector2 position = Vector2.ZERO;
		[ShareContract(ShareType.Unreliable)]
		public Angle1 angle = new Angle1(0);

		public bool ready;
		public bool destroyed;
		/// <summary>
		/// Example: firing from full energy leaves .8, and 0.8 seconds of recharge at 1/4 per
		/// second restores it.
		/// </summary>
		public double energy = 1;//value from 0 to 1. Can change in positive steps of 1/TimeToRecharge per second. Can change by negative steps of CostToFireLaser when firing a shot
		public double health = 1;//value from 0 to 1. 0 means player is destroyed
	}
}
