#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace Attackios
{
    public class AttackiosGame
    {
        /// <summary>
        /// A fresh world of its own, separate from any copy reached through ShareClient.
        /// </summary>
        public AttackiosWorld world = new AttackiosWorld();

        public void Initialize()
        {
            
        }

        public void Update()
        {
            
        }
    }
}
