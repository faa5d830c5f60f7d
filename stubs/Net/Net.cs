// Stands in for XNA 3.1's Microsoft.Xna.Framework.Net (Xbox Live sessions), a plain stand-in for the
// game's server: only this machine takes part. BeginFind finds no session, BeginCreate hosts one with
// the local gamers, and data sent reaches nobody.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked
    }

    [Flags]
    public enum SendDataOptions
    {
        None = 0,
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3,
        Chat = 4
    }

    /// <summary> Eight optional integers that sessions are matched by. </summary>
    public class NetworkSessionProperties : Collection<int?>
    {
        public NetworkSessionProperties()
            : base(new List<int?>(new int?[8]))
        {
        }
    }

    public class NetworkGamer
    {
        internal NetworkGamer(string gamertag, bool isLocal)
        {
            Gamertag = gamertag;
            IsLocal = isLocal;
        }

        public string Gamertag { get; private set; }
        public bool IsLocal { get; private set; }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        internal LocalNetworkGamer(SignedInGamer gamer)
            : base(gamer.Gamertag, true)
        {
        }

        public bool IsReady { get; set; }

        /// <summary> Nobody else is in the session: nothing ever arrives. </summary>
        public bool IsDataAvailable
        {
            // Always false in this stub, whereas XNA's IsDataAvailable is true while packets from
            // other gamers wait to be received.
            get { return false; }
        }

        public void EnableSendVoice(NetworkGamer remoteGamer, bool enable)
        {
        }

        /// <summary> The packet goes to nobody; the writer is emptied as after a send. </summary>
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            // This stub only empties the writer, whereas XNA also delivers the packet to
            // recipient.
            data.BaseStream.SetLength(0);
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            throw new InvalidOperationException("No data is available: this machine is alone in the session.");
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class AvailableNetworkSession
    {
        public string HostGamertag { get; private set; }
        public int CurrentGamerCount { get; private set; }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection()
            : base(new List<AvailableNetworkSession>())
        {
        }
    }

    public class NetworkSession : IDisposable
    {
        NetworkSession(IEnumerable<SignedInGamer> localGamers)
        {
            LocalGamers = new ReadOnlyCollection<LocalNetworkGamer>(localGamers.Select(g => new LocalNetworkGamer(g)).ToList());
            RemoteGamers = new ReadOnlyCollection<NetworkGamer>(new List<NetworkGamer>());
            Host = LocalGamers[0];
        }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers { get; private set; }
        public ReadOnlyCollection<NetworkGamer> RemoteGamers { get; private set; }
        public NetworkGamer Host { get; private set; }
        public bool IsHost
        {
            get { return Host.IsLocal; }
        }
        public bool AllowHostMigration { get; set; }
        public bool AllowJoinInProgress { get; set; }

        /// <summary> Nobody joins a session on this machine alone. </summary>
        public event EventHandler<GamerJoinedEventArgs> GamerJoined;

        /// <summary> Nothing arrives from the network here. </summary>
        public void Update()
        {
        }

        public void Dispose()
        {
        }

        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            // Every argument is ignored and EndFind gets an empty session list, whereas XNA
            // searches for sessions of sessionType that match searchProperties.
            return new CompletedAsyncResult(new AvailableNetworkSessionCollection(), callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)((CompletedAsyncResult)result).Result;
        }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            // sessionType, maxGamers, privateGamerSlots and sessionProperties are ignored here,
            // and no remote gamer ever joins the session this creates.
            return new CompletedAsyncResult(new NetworkSession(localGamers), callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)((CompletedAsyncResult)result).Result;
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return new CompletedAsyncResult(null, callback, asyncState);
        }

        /// <summary> No session is ever found here, so none can be joined. </summary>
        public static NetworkSession EndJoin(IAsyncResult result)
        {
            throw new InvalidOperationException("There is no session to join: this machine is alone.");
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter()
            : base(new MemoryStream())
        {
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
            set { BaseStream.Position = value; }
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader()
            : base(new MemoryStream())
        {
        }

        public int Length
        {
            get { return (int)BaseStream.Length; }
        }

        public int Position
        {
            get { return (int)BaseStream.Position; }
        }
    }
}
