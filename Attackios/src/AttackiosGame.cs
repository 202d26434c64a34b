/*
 * Holds one AttackiosWorld and advances its logic once per Update call; Initialize does nothing
 * yet.
 */
#region Using Statements
#endregion

namespace Attackios
{
    public class AttackiosGame
    {
        public AttackiosWorld world = new AttackiosWorld();

        public void Initialize()
        {
            
        }

        public void Update()
        {
            world.UpdateLogic();
        }
    }
}
