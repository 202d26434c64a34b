using System;
using ShareLib;
using MelsaTor;
using System.Linq;

namespace Attackios
{
	/// <summary>
	/// Shared game state: one list of players, shots and chat lines that is synchronised to
	/// clients.
	/// </summary>
	public class AttackiosWorld : SharedObject
	{
		public string ServerMessageOfTheDay = "Welcome to Attackios!";

		public ShareList<PlayerInfo> players = new ShareList<PlayerInfo>();
		public ShareList<LaserShot> laserShots = new ShareList<LaserShot>();
		public ShareList<string> chatMessages = new ShareList<string>();

		public void UpdateLogic()
		{
			// Shots are never removed from the list here, only marked destroyed, so the list is
			// not changed while being enumerated.
			foreach (var shot in laserShots)
				if (!shot.destroyed && shot.owner != null)
				{
					var pos = shot.GetCurrentPosition(DateTime.Now);//get the shot's current position

					// DistanceSq avoids a square root per player; the result orders players the
					// same way as true distance.
					var target = players.Where(p => shot.owner != p && !p.destroyed).ArgMin(p => p.position.DistanceSq(pos));//get the enemy player that is closest to the shot

					// Only the nearest other live player is tested, so one shot can hit at most
					// one player per tick.
					if (target != null && target.position.Distance(pos) < PlayerInfo.CollisionRadius)//if the enemy player is in collision distance
					{
						shot.destroyed = true;//then the shot has been destroyed, but the enemy player may not have been destroyed

						target.health -= LaserShot.Damage;//the laser damages the enemy's health
						// Health at 0 destroys, and so does the rounding left by five hits of .2
						// from 1.
						if (target.health < 1e-9)
						{//if the enemy player is out of health
							target.destroyed = true;//then the player is destroyed
							target.health = 0;//the player's health cannot be nagative
						}
						shareViewer.Flush(shot);//flush the information about the laser so that when a new client joins, they will not get events about a shot that has already happened
						shareViewer.Flush(target);//flush the target's info
					}
				}
		}
	}
}
