using System;
using System.IO;

namespace Ixrero.Serialization
{
    /// <summary>
    /// A type that writes and reads itself, in place of BinarySerializationExtensions' reflection.
    /// It needs a public default constructor.
    /// </summary>
    public interface IBinarySerilization
    {
        /// <summary>
        /// Deserialize must read exactly what Serialize wrote, in the same order.
        /// </summary>
        void Serialize(BinaryWriter writer);
        void Deserialize(BinaryReader reader);
    }
}
