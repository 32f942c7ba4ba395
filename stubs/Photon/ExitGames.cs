// Stand-in for the Photon client library types that PUN classic 1.7x uses (namespace ExitGames.Client.Photon): Hashtable,
// ConnectionProtocol, DebugLevel, OperationResponse and Protocol.Serialize/Deserialize (a binary round trip on this machine).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a Dictionary whose indexer answers null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }
    }

    public enum ConnectionProtocol : byte { Udp = 0, Tcp = 1 }

    public enum DebugLevel : byte { OFF = 0, ERROR = 1, WARNING = 2, INFO = 3, ALL = 5 }

    /// <summary>An operation's answer from the server (src only names the type).</summary>
    public class OperationResponse { }

    /// <summary>Serializes the values Photon sends (primitives, strings, Unity vectors, arrays, Hashtables) to bytes and back.</summary>
    public static class Protocol
    {
        static readonly Type[] types =
        {
            null, typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double), typeof(string),
            typeof(Vector2), typeof(Vector3), typeof(Quaternion), typeof(Hashtable), typeof(object)
        };
        const byte ArrayCode = 100;

        /// <summary>
        /// Bytes here use the stub's own layout (a one-byte index into types, then the value, with
        /// arrays under code 100), not Photon's wire format, so data serialized by the real library
        /// does not read back here.
        /// </summary>
        public static byte[] Serialize(object obj)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms)) Write(w, obj);
            return ms.ToArray();
        }

        public static object Deserialize(byte[] serializedData)
        {
            using (var r = new BinaryReader(new MemoryStream(serializedData))) return Read(r);
        }

        static byte Code(Type t)
        {
            int i = Array.IndexOf(types, t);
            if (i <= 0 || t == typeof(object)) throw new ArgumentException("Protocol.Serialize can't serialize the type " + t);
            return (byte)i;
        }

        /// <summary>
        /// A type outside the table throws ArgumentException here. That includes a generic
        /// Dictionary that is not a Hashtable, which Photon itself serializes.
        /// </summary>
        static void Write(BinaryWriter w, object o)
        {
            if (o == null) { w.Write((byte)0); return; }
            if (o is Array a)
            {
                Type e = a.GetType().GetElementType();
                w.Write(ArrayCode);
                w.Write(e == typeof(object) ? (byte)(types.Length - 1) : Code(e));
                w.Write(a.Length);
                foreach (object item in a) Write(w, item);
                return;
            }
            w.Write(Code(o.GetType()));
            switch (o)
            {
                case bool v: w.Write(v); break;
                case byte v: w.Write(v); break;
                case short v: w.Write(v); break;
                case int v: w.Write(v); break;
                case long v: w.Write(v); break;
                case float v: w.Write(v); break;
                case double v: w.Write(v); break;
                case string v: w.Write(v); break;
                case Vector2 v: w.Write(v.x); w.Write(v.y); break;
                case Vector3 v: w.Write(v.x); w.Write(v.y); w.Write(v.z); break;
                case Quaternion v: w.Write(v.x); w.Write(v.y); w.Write(v.z); w.Write(v.w); break;
                case Hashtable h:
                    w.Write(h.Count);
                    foreach (KeyValuePair<object, object> pair in h) { Write(w, pair.Key); Write(w, pair.Value); }
                    break;
            }
        }

        static object Read(BinaryReader r)
        {
            byte code = r.ReadByte();
            if (code == ArrayCode)
            {
                Type e = types[r.ReadByte()];
                var a = Array.CreateInstance(e, r.ReadInt32());
                for (int i = 0; i < a.Length; i++) a.SetValue(Read(r), i);
                return a;
            }
            switch (code)
            {
                case 0: return null;
                case 1: return r.ReadBoolean();
                case 2: return r.ReadByte();
                case 3: return r.ReadInt16();
                case 4: return r.ReadInt32();
                case 5: return r.ReadInt64();
                case 6: return r.ReadSingle();
                case 7: return r.ReadDouble();
                case 8: return r.ReadString();
                case 9: return new Vector2(r.ReadSingle(), r.ReadSingle());
                case 10: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 11: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case 12:
                    var h = new Hashtable();
                    for (int n = r.ReadInt32(); n > 0; n--) { object key = Read(r); h[key] = Read(r); }
                    return h;
                default: throw new ArgumentException("Protocol.Deserialize: unknown type code " + code);
            }
        }
    }
}
