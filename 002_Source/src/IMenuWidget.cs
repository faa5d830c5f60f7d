/*
 * Contract for menu parts that Menu calls once for each Update pass and each Draw pass.
 */
using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GardaRix
{
	/// <summary>
	/// Menu widget interface
	/// </summary>
	public interface IMenuWidget
	{
		void Update(GameTime time);
		void Draw(GameTime time);
	}
}
