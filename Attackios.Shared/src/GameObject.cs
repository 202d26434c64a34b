/*
 * Abstract base for game objects; subclasses must implement Draw and Update.
 */
namespace Attackios
{
	public abstract class GameObject
	{
		public GameInfo parent;

		public abstract void Draw();
		public abstract void Update();
	}
}
