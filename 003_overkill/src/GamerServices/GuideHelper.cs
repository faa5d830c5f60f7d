using System;

using Microsoft.Xna.Framework;

namespace Ixrero.GamerServices
{
    /// <summary>
    /// An empty hook, because the Guide needs no per-frame work here.
    /// </summary>
    public static class GuideHelper
    {
        /// <summary>
        /// Called by IxreroGame every frame. The Guide (stood in for here) finishes its work when it is asked,
        /// so nothing waits for a later frame.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
        }
    }
}
