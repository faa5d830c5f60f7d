// Stands in for XNA 3.1's Microsoft.Xna.Framework.GamerServices gamers and GamerServicesComponent:
// the profiles that Guide.ShowSignIn signs in on this machine.
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary> The Xbox gamer services pump; the stand-in Guide does its work at once, so it is a plain GameComponent. </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }

    public abstract class Gamer
    {
        public string Gamertag { get; protected set; }

        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public sealed class SignedInGamerCollection : Collection<SignedInGamer>
    {
        /// <summary> The gamer signed in at a controller, or null. </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get { return this.FirstOrDefault(g => g.PlayerIndex == index); }
        }
    }

    public sealed class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag, PlayerIndex index, bool live)
        {
            Gamertag = gamertag;
            PlayerIndex = index;
            IsSignedInToLive = live;
            Privileges = new GamerPrivileges(live);
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get; private set; }
        public GamerPrivileges Privileges { get; private set; }

        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        internal static void OnSignedIn(SignedInGamer gamer)
        {
            if (SignedIn != null)
                SignedIn(null, new SignedInEventArgs(gamer));
        }
    }

    public sealed class GamerPrivileges
    {
        internal GamerPrivileges(bool live)
        {
            AllowOnlineSessions = live;
            AllowPurchaseContent = live;
        }

        public bool AllowOnlineSessions { get; private set; }
        public bool AllowPurchaseContent { get; private set; }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }
}
