using System;
using System.Collections.Generic;
using System.IO;

namespace Ixrero.LiveSharing
{
    /// <summary>
    /// Data shared with the other players of a LiveShareConnection session.
    /// </summary>
    public interface ILiveSharedDataProtocol
    {
        /// <summary>
        /// Whatever Transmit writes, Recieve on the other machine must read in the same order.
        /// </summary>
        void Transmit(BinaryWriter outputStream);
        void Recieve(BinaryReader inputStream);
    }

    /// <summary>
    /// The protocols a LiveShareConnection sends and receives, by key; the same key on every machine.
    /// </summary>
    public static class ILiveSharedDataProtocolRegistration
    {
        /// <summary>
        /// This is a plain Dictionary with no locking.
        /// </summary>
        public static readonly Dictionary<uint, ILiveSharedDataProtocol> RegisteredProtocols = new Dictionary<uint, ILiveSharedDataProtocol>();
    }
}
