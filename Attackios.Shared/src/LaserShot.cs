using System;
using MelsaTor;

namespace Attackios
{
	public class LaserShot
	{
		public static double Speed = 300;//how many pixels a shot travels in a second
		public static float Length = 20;//how long the drawn line segment is
		public static double Damage = .2;//how much damage a shot does

		public Vector2 startPosition;
		public Angle1 direction;
		public DateTime createdTime;

		/// <summary>
		/// Destroyed shots stay in the shared list; UpdateLogic skips them.
		/// </summary>
		public bool destroyed;//if this becomes true, then the shot hit the player or something

		public PlayerInfo owner;

		public void Update()
		{
		}

		public void Draw()
		{
		}

		/// <summary>
		/// from the current time, to know the current position
		/// </summary>
		public Vector2 GetCurrentPosition(DateTime time){ return startPosition + direction.ToVector() * (time - createdTime).TotalSeconds * Speed; }
	}
}
