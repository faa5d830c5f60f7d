/*
 * Reflection-based binary write and read extensions for BinaryWriter and BinaryReader. Reference
 * types get a leading null flag. Built-in primitives, decimal, string and DateTime go straight
 * through the writer and reader. Any other type either handles itself through IBinarySerilization
 * or is written as its public readable-and-writable properties, then its public mutable fields,
 * recursively. Deserialize walks the same members in the same order, so both sides must see the
 * same type definition.
 */
using System;
using System.IO;
using System.Reflection;

namespace Ixrero.Serialization
{

    #region Serialization
    public static class BinarySerializationExtensions
    {
        /// <summary>
        /// Uses the static type T, not the runtime type, so a derived object passed as its base
        /// type is written with only the base type's members.
        /// </summary>
        public static void Serialize<T>(this BinaryWriter writer, T obj)
        {
            Serialize(writer, obj, typeof(T));
        }

        static void Serialize(this BinaryWriter writer, object obj, Type objType)
        {
            // Only class types get the null flag. Value types, including DateTime and custom
            // structs, are written without one.
            if (objType.IsClass)
            {
                bool isnull = (obj == null);
                writer.Write(isnull);
                if (isnull)
                    return;
            }

            // Each primitive uses the matching BinaryWriter overload, and strings are
            // length-prefixed by BinaryWriter. DateTime is stored as its Ticks only, so it reads
            // back with Kind Unspecified.
            if (objType == typeof(bool))
                writer.Write((bool)obj);
            else if (objType == typeof(char))
                writer.Write((char)obj);
            else if (objType == typeof(byte))
                writer.Write((byte)obj);
            else if (objType == typeof(sbyte))
                writer.Write((sbyte)obj);
            else if (objType == typeof(short))
                writer.Write((short)obj);
            else if (objType == typeof(int))
                writer.Write((int)obj);
            else if (objType == typeof(long))
                writer.Write((long)obj);
            else if (objType == typeof(ushort))
                writer.Write((ushort)obj);
            else if (objType == typeof(uint))
                writer.Write((uint)obj);
            else if (objType == typeof(ulong))
                writer.Write((ulong)obj);
            else if (objType == typeof(float))
                writer.Write((float)obj);
            else if (objType == typeof(double))
                writer.Write((double)obj);
            else if (objType == typeof(decimal))
                writer.Write((decimal)obj);
            else if(objType == typeof(string))
                writer.Write((string)obj);
            else if (objType == typeof(DateTime))
                writer.Write(((DateTime)obj).Ticks);
            else
            {
                // A type implementing IBinarySerilization writes itself, and its members are not
                // reflected over. Its Deserialize must read exactly what this writes.
                var serialiser = obj as IBinarySerilization;
                if(serialiser != null)
                {
                    serialiser.Serialize(writer);
                }
                else
                {
                    // Indexers and properties lacking a getter or setter are skipped, since they
                    // could not be restored on reading.
                    var props = objType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    foreach (var prop in props)
                    {
                        if (prop.CanRead && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                        {
                            // Skipped if the property carries DontSerialize or its declared type,
                            // or a base of that type, does. The recursion uses the declared
                            // property type, so the static-type rule applies to nested values too.
                            if (Attribute.GetCustomAttribute(prop, typeof(DontSerializeAttribute)) == null && prop.PropertyType.GetCustomAttributes(typeof(DontSerializeAttribute), true).Length == 0)
                            {
                                object val = prop.GetValue(obj, null);
                                Serialize(writer, val, prop.PropertyType);
                            }
                        }
                    }

                    var fields = objType.GetFields(BindingFlags.Public | BindingFlags.Instance);
                    foreach (var field in fields)
                    {
                        // Constants, readonly fields and fields marked NonSerialized are left out,
                        // along with the DontSerialize cases below.
                        if (!field.IsLiteral && !field.IsInitOnly && !field.IsNotSerialized)
                        {
                            if (Attribute.GetCustomAttribute(field, typeof(DontSerializeAttribute)) == null && field.FieldType.GetCustomAttributes(typeof(DontSerializeAttribute), true).Length == 0)
                            {
                                object val = field.GetValue(obj);
                                Serialize(writer, val, field.FieldType);
                            }
                        }
                    }
                }
            }
        }

        public static T Deserialize<T>(this BinaryReader reader)
        {
            return (T)Deserialize(reader, typeof(T));
        }

        static object Deserialize(this BinaryReader reader, Type objType)
        {
            // The null flag is read only for class types, matching Serialize. Reading with a
            // different type than was written misaligns the stream.
            if (objType.IsClass)
            {
                bool isnull = reader.ReadBoolean();
                if (isnull)
                    return null;
            }

            // Primatives are handled by the basic types

            if (objType == typeof(bool))
                return reader.ReadBoolean();
            if (objType == typeof(char))
                return reader.ReadChar();
            if (objType == typeof(byte))
                return reader.ReadByte();
            if (objType == typeof(sbyte))
                return reader.ReadSByte();
            if (objType == typeof(short))
                return reader.ReadInt16();
            if (objType == typeof(int))
                return reader.ReadInt32();
            if (objType == typeof(long))
                return reader.ReadInt64();
            if (objType == typeof(ushort))
                return reader.ReadUInt16();
            if (objType == typeof(uint))
                return reader.ReadUInt32();
            if (objType == typeof(ulong))
                return reader.ReadUInt64();
            if (objType == typeof(float))
                return reader.ReadSingle();
            if (objType == typeof(double))
                return reader.ReadDouble();
            if (objType == typeof(decimal))
                return reader.ReadDecimal();
            if (objType == typeof(string))
                return reader.ReadString();
            if (objType == typeof(DateTime))
                return new DateTime(reader.ReadInt64());

            // Anything other than a primative
            object obj;
            try
            {
                // Every non-primitive type needs a public parameterless constructor; otherwise the
                // failure is rethrown as InvalidOperationException naming the type. Members
                // skipped by the filters keep the values the constructor gave them.
                obj = Activator.CreateInstance(objType);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("The type '" + objType.Name + "' doesn't have a public default constructor!", ex);
            }

            var serialiser = obj as IBinarySerilization;
            if (serialiser != null)
            {
                serialiser.Deserialize(reader);
            }
            else
            {
                var props = objType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                foreach (var prop in props)
                {
                    if (prop.CanRead && prop.CanWrite && prop.GetIndexParameters().Length == 0)
                    {
                        if (Attribute.GetCustomAttribute(prop, typeof(DontSerializeAttribute)) == null && prop.PropertyType.GetCustomAttributes(typeof(DontSerializeAttribute), true).Length == 0)
                        {
                            // Each value is read with the declared property type, in GetProperties
                            // order, which must match the order used when writing.
                            prop.SetValue(obj, Deserialize(reader, prop.PropertyType), null);
                        }
                    }
                }

                var fields = objType.GetFields(BindingFlags.Public | BindingFlags.Instance);
                foreach (var field in fields)
                {
                    if (!field.IsLiteral && !field.IsInitOnly && !field.IsNotSerialized)
                    {
                        if (Attribute.GetCustomAttribute(field, typeof(DontSerializeAttribute)) == null && field.FieldType.GetCustomAttributes(typeof(DontSerializeAttribute), true).Length == 0)
                        {
                            // Fields are read after all properties, as they were written.
                            field.SetValue(obj, Deserialize(reader, field.FieldType));
                        }
                    }
                }
            }
            return obj;
        }
    }
    #endregion
}
