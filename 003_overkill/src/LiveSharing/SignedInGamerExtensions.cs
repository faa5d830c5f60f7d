/*
 * Two extension helpers used by the session code: one decides whether a signed-in gamer may join
 * online sessions, and one finds an item's zero-based position in a sequence.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using System.Linq;

namespace Ixrero.LiveSharing
{
    static class SignedInGamerExtensions
    {
        public static bool CanPlayLive(this SignedInGamer gamer)
        {
            return gamer.IsSignedInToLive && gamer.Privileges.AllowOnlineSessions;
        }

        /// <summary>
        /// Counts the items before the first equal one, so a missing value returns the length:
        /// ["a","b"] searched for "c" gives 2.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> enumerable, T value)
        {
            return enumerable.TakeWhile(tag => !tag.Equals(value)).Count();
        }
    }
}
