/*
 * Keeps this machine in a shared network session and swaps registered protocol data with other
 * players. Update drives a state machine: while Disconnected it starts an async find, or a create
 * once ten finds have been started, and the callbacks move the state through Searching, Joining or
 * Creating to Connected or back to Disconnected. On entering a session, and whenever a gamer
 * joins, SendData packs every registered protocol into one reliable packet, and RecieveData hands
 * each incoming block to the protocol with the matching key. A client leaves once the host's data
 * arrives, while a host stays until no one has joined for five minutes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;

namespace Ixrero.LiveSharing
{
    public class LiveShareConnection
    {
        /// <summary>
        /// Slot and value written into the session properties for both find and create, so searches
        /// only match sessions that carry the same property.
        /// </summary>
        public const int SessionPropertyIndex = 0;
        public const int SessionPropertyValue = int.MaxValue; /// Any value within the u32 range will be fine
        public const int MaxPreviousHostDepth = 10;
        public const int MaxAttemptsBeforeServerCreation = 10;

        /// <summary>
        /// Number of finds started since the last session was entered or the last create; compared
        /// against MaxAttemptsBeforeServerCreation in AttemptConnection.
        /// </summary>
        int m_findAttemptCount = 0;

        NetworkSession __m_session;
        /// <summary>
        /// Assigning here disposes any previous session, so assigning null in EndConnections also
        /// tears the current one down. A new non-null session resets the find counter and records
        /// its host in m_previousHosts.
        /// </summary>
        NetworkSession m_session
        {
            get
            {
                return __m_session;
            }
            set
            {
                if (__m_session != null)
                    __m_session.Dispose();
                __m_session = value;
                if (__m_session != null)
                {
                    m_findAttemptCount = 0;
                    // Dropping the oldest names first keeps the queue at no more than
                    // MaxPreviousHostDepth entries once the new host is added.
                    while (m_previousHosts.Count >= MaxPreviousHostDepth)
                        m_previousHosts.Dequeue();
                    m_previousHosts.Enqueue(__m_session.Host.Gamertag);
                }
            }
        }

        /// <summary>
        /// Hosts of past sessions, oldest first; OnFoundGame ranks found sessions by their host's
        /// position here.
        /// </summary>
        Queue<string> m_previousHosts = new Queue<string>(MaxPreviousHostDepth);

        enum ConnectionState
        {
            Disabled,
            Disconnected,
            Connected,
            Searching,
            Joining,
            Creating
        }
        ConnectionState m_state = ConnectionState.Disconnected;

        /// <summary>
        /// Handle of the pending find, join or create, which EndConnections uses to finish it.
        /// </summary>
        IAsyncResult m_async = null;


        SignedInGamer m_liveGamer;

        /// <summary>
        /// Reset on entering a session and on each GamerJoined event; UpdateHost measures the
        /// five-minute idle limit from it.
        /// </summary>
        DateTime m_lastClientConnectTime = DateTime.Now;

        /// <summary> 
        /// Internal, use <Manager>.Connection instead. 
        /// </summary>
        internal LiveShareConnection()
        {
            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);

            // Picks a Live-capable gamer that is already signed in, since the SignedIn event only
            // reports later sign-ins.
            FindNewHostGamer();
        }

        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            // Acts only when the gamer used for networking signs out; other players signing out
            // are ignored.
            if (m_liveGamer != null && m_liveGamer.PlayerIndex == e.Gamer.PlayerIndex)
            {
                m_liveGamer = null;
                if (m_session != null)
                {
                    Disconnect();
                }

                FindNewHostGamer();
            }
        }

        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            // Keeps the first eligible gamer and does not replace one already chosen.
            if (m_liveGamer == null && e.Gamer.CanPlayLive())
                m_liveGamer = e.Gamer;
        }

        void FindNewHostGamer()
        {
            m_liveGamer = null;
            foreach (SignedInGamer g in Gamer.SignedInGamers)
            {
                if (g.CanPlayLive())
                {
                    m_liveGamer = g;
                    break;
                }
            }
        }

        /// <summary>
        /// Does nothing without a Live-capable gamer, so the state stays Disconnected and every
        /// Update retries. Setting the state before the Begin call stops Update from starting a
        /// second operation until the callback changes it.
        /// </summary>
        void AttemptConnection()
        {
            if (m_liveGamer != null)
            {
                SignedInGamer[] localGamers = new SignedInGamer[] { m_liveGamer };
                NetworkSessionProperties props = new NetworkSessionProperties();
                props[SessionPropertyIndex] = SessionPropertyValue;
                // The post-increment makes calls one to ten search and the eleventh create a
                // session, after which the count restarts at zero.
                if (m_findAttemptCount++ < MaxAttemptsBeforeServerCreation)
                {
                    m_state = ConnectionState.Searching;
                    m_async = NetworkSession.BeginFind(
                        NetworkSessionType.PlayerMatch,
                        localGamers,
                        props,
                        OnFoundGame, null);
                }
                else
                {
                    m_findAttemptCount = 0;

                    m_state = ConnectionState.Creating;
                    m_async = NetworkSession.BeginCreate(
                        NetworkSessionType.PlayerMatch,
                        localGamers,
                        31,
                        0,
                        props,
                        OnCreatedConnection, null);
                }
            }
        }

        void OnFoundGame(IAsyncResult result)
        {
            // A callback that finishes after Enabled was set to false leaves the state Disabled.
            if (m_state == ConnectionState.Disabled)
                return;
            try
            {
                int highestHostPreference = SessionPropertyValue;
                AvailableNetworkSession preferred_session = null;
                AvailableNetworkSessionCollection found_games = NetworkSession.EndFind(result);
                for (int i = 0; i < found_games.Count; ++i)
                {
                    int hostPref = m_previousHosts.IndexOf(found_games[i].HostGamertag);
                    // Because && binds tighter than ||, the first session is always taken, and a
                    // later one replaces it only if it has fewer gamers and a host index no higher
                    // than the current pick. IndexOf gives a host missing from m_previousHosts the
                    // queue's length, so with previous hosts [A, B], a host A session scores 0 and
                    // an unknown host scores 2.
                    if ((preferred_session == null || found_games[i].CurrentGamerCount < preferred_session.CurrentGamerCount) && hostPref <= highestHostPreference || preferred_session == null)
                    {
                        preferred_session = found_games[i];
                        highestHostPreference = hostPref;
                    }
                }

                if (preferred_session != null)
                {
                    m_state = ConnectionState.Joining;
                    m_async = NetworkSession.BeginJoin(preferred_session, OnJoinedGame, null);
                }
                else
                {
                    m_async = null;
                    m_state = ConnectionState.Disconnected;
                }
            }
            catch
            {
                m_async = null;
                m_state = ConnectionState.Disconnected;
            }
        }

        /// <summary>
        /// Marks every local gamer ready and turns off voice to each remote gamer. A failure for
        /// one gamer is swallowed so the others are still handled.
        /// </summary>
        void ReadyLocalGamers()
        {
            try
            {
                foreach (LocalNetworkGamer g in m_session.LocalGamers)
                {
                    try
                    {
                        g.IsReady = true;

                        foreach (NetworkGamer rg in m_session.RemoteGamers)
                        {
                            g.EnableSendVoice(rg, false);
                        }
                    }
                    catch
                    { }
                }
            }
            catch
            { }
        }

        void OnEnterSession()
        {
            ReadyLocalGamers();
            // Subscribing here sends data to later joiners, while the loop below covers gamers
            // already present.
            m_session.GamerJoined += new EventHandler<GamerJoinedEventArgs>(m_session_GamerJoined);

            foreach (NetworkGamer gamer in m_session.RemoteGamers)
            {
                SendData(gamer);
            }

            m_lastClientConnectTime = DateTime.Now;
        }

        void OnJoinedGame(IAsyncResult result)
        {
            if (m_state == ConnectionState.Disabled)
                return;
            try
            {
                m_session = NetworkSession.EndJoin(result);
                m_async = null;

                if (m_session != null)
                {
                    m_lastClientConnectTime = DateTime.Now;
                    m_state = ConnectionState.Connected;
                    OnEnterSession();
                }
                else
                {
                    // Sent to the catch below, which sets the state back to Disconnected.
                    throw new Exception("Failed to join for some reason!");
                }
            }
            catch (Exception)
            {
                m_async = null;
                m_state = ConnectionState.Disconnected;
            }
        }

        void OnCreatedConnection(IAsyncResult result)
        {
            if (m_state == ConnectionState.Disabled)
                return;
            try
            {
                m_session = NetworkSession.EndCreate(result);
                if (m_session != null)
                {
                    // Turning off host migration means the session does not continue under a new
                    // host when this one leaves.
                    m_session.AllowHostMigration = false;
                    m_session.AllowJoinInProgress = true;
                    m_lastClientConnectTime = DateTime.Now;
                    m_state = ConnectionState.Connected;
                    OnEnterSession();
                }
                else
                    m_state = ConnectionState.Disconnected;
            }
            catch
            {
                m_async = null;
                m_state = ConnectionState.Disconnected;
            }
        }

        void m_session_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            SendData(e.Gamer);
            m_lastClientConnectTime = DateTime.Now;
        }

        /// <summary>
        /// Finishes whichever async operation matches the current state, ignoring its errors, then
        /// drops the handle and disposes the session through the m_session setter.
        /// </summary>
        void EndConnections()
        {
            try
            {
                switch (m_state)
                {
                    case ConnectionState.Creating:
                        NetworkSession.EndCreate(m_async);
                        break;
                    case ConnectionState.Joining:
                        NetworkSession.EndJoin(m_async);
                        break;
                    case ConnectionState.Searching:
                        NetworkSession.EndFind(m_async);
                        break;
                }
            }
            catch
            { }

            m_async = null;
            m_session = null;
        }

        void Disconnect()
        {
            EndConnections();
            m_state = ConnectionState.Disconnected;
        }

        public bool Enabled
        {
            get
            {
                return m_state != ConnectionState.Disabled;
            }
            set
            {
                // Enabling only sets Disconnected so the next Update starts searching; disabling
                // also ends any pending operation or session.
                if (Enabled != value)
                {
                    if (value)
                    {
                        m_state = ConnectionState.Disconnected;
                    }
                    else
                    {
                        EndConnections();
                        m_state = ConnectionState.Disabled;
                    }
                }
            }
        }

        /// <summary>
        /// Manager class calls this function
        /// </summary>
        public void Update()
        {
            // Searching, Joining, Creating and Disabled do nothing here; the async callbacks leave
            // those states.
            switch (m_state)
            {
                case ConnectionState.Connected:
                    m_session.Update();
                    {
                        if (m_session.IsHost)
                            UpdateHost();
                        else
                            UpdateClient();
                    }
                    break;
                case ConnectionState.Disconnected:
                    AttemptConnection();
                    break;
            }
        }

        void UpdateClient()
        {
            // RecieveData returns true once a packet from the host has been read, so the client
            // leaves and the next Update begins a new search.
            if (RecieveData())
                Disconnect();
        }

        void UpdateHost()
        {
            DateTime now = DateTime.Now;
            TimeSpan diff = now.Subtract(m_lastClientConnectTime);

            RecieveData();

            /// If no users have connected in the last 5 minutes, the server must have been orphaned
            if (diff > TimeSpan.FromMinutes(5))
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Packet layout: an int count, then for each protocol its uint key, an int byte length and
        /// the bytes written by Transmit. Local gamers are skipped, and the packet goes reliably
        /// from the first local gamer.
        /// </summary>
        void SendData(NetworkGamer to)
        {
            if (to.IsLocal == false)
            {
                PacketWriter writer = new PacketWriter();
                try
                {
                    writer.Write(ILiveSharedDataProtocolRegistration.RegisteredProtocols.Count());
                    foreach (KeyValuePair<uint, ILiveSharedDataProtocol> kvp in ILiveSharedDataProtocolRegistration.RegisteredProtocols)
                    {
                        writer.Write(kvp.Key);
                        int lengthPosition = writer.Position;
                        // Reserves four bytes at lengthPosition that are rewritten with the real
                        // length once Transmit has run.
                        writer.Write(0xBAADF00D);
                        kvp.Value.Transmit(writer);

                        // Subtracting the four reserved bytes leaves only the payload: with
                        // lengthPosition 8 and Transmit writing 20 bytes, Position is 32 and
                        // newLen is 20.
                        int newLen = writer.Position - lengthPosition - 4;
                        writer.Position = lengthPosition;
                        writer.Write(newLen);
                        // Returns to the end so the next protocol's key is appended after this
                        // payload.
                        writer.Seek(0, SeekOrigin.End);
                    }

                    writer.Flush();

                    m_session.LocalGamers[0].SendData(writer, SendDataOptions.Reliable, to);
                }
                finally
                {
                    writer.Close();
                }
            }
        }

        bool RecieveData()
        {
            bool receivedFromHost = false;

            while (m_session.LocalGamers[0].IsDataAvailable)
            {
                PacketReader reader = new PacketReader();
                try
                {
                    NetworkGamer gamer;
                    m_session.LocalGamers[0].ReceiveData(reader, out gamer);
                    int count = reader.ReadInt32();
                    // At least eight bytes must remain for a key and a length, so a short packet
                    // ends the loop rather than reading past its end.
                    for (int i = 0; i < count && reader.Length - reader.Position >= 8; ++i)
                    {
                        uint key = reader.ReadUInt32();
                        int numBytes = reader.ReadInt32();
                        // A negative length or one larger than the remaining bytes stops reading
                        // this packet, and the outer loop moves on to the next one.
                        if (numBytes < 0 || numBytes > reader.Length - reader.Position)
                            break;
                        byte[] data = reader.ReadBytes(numBytes);

                        ILiveSharedDataProtocol protocol;

                        try
                        {
                            // When no key matches, FirstOrDefault yields a default pair whose
                            // Value is null, so the block is skipped. An exception from a
                            // protocol's Recieve affects only its own block.
                            protocol = ILiveSharedDataProtocolRegistration.RegisteredProtocols.FirstOrDefault(
                                (KeyValuePair<uint, ILiveSharedDataProtocol> pair) =>
                                {
                                    return pair.Key == key;
                                }).Value;


                            if (protocol != null)
                                protocol.Recieve(new BinaryReader(new MemoryStream(data, false)));
                        }
                        catch
                        {
                        }
                    }

                    // Matches the sender to the host by gamertag, so any one packet from the host
                    // makes the method return true.
                    receivedFromHost |= m_session.Host.Gamertag == gamer.Gamertag;
                }
                finally
                {
                    reader.Close();
                }
            }

            return receivedFromHost;
        }
    }
}
