// Stand-in for the Unity engine: UnityEngine.Networking (UNet) for a lone host that is both server and client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Method)] public sealed class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class CommandAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ClientRpcAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Method)] public sealed class TargetRpcAttribute : Attribute { public int channel; }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SyncVarAttribute : Attribute { public string hook; }

    public static class NetworkServer
    {
        public static bool active { get; } = true;
        public static void Spawn(GameObject obj) { if (obj && !obj.GetComponent<NetworkIdentity>()) obj.AddComponent<NetworkIdentity>(); }
        public static void Destroy(GameObject obj) => Object.Destroy(obj);
        public static GameObject FindLocalObject(NetworkInstanceId netId) => NetworkIdentity.Find(netId);
    }

    public static class NetworkClient
    {
        public static bool active { get; } = true;
    }

    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        public NetworkInstanceId(uint value) { Value = value; }
        public uint Value { get; }
        public static NetworkInstanceId Invalid => new NetworkInstanceId(uint.MaxValue);
        public bool IsEmpty() => Value == 0;
        public bool Equals(NetworkInstanceId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId other && Equals(other);
        public override int GetHashCode() => (int)Value;
        public override string ToString() => Value.ToString();
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;
    }

    public class NetworkIdentity : MonoBehaviour
    {
        static uint lastId;
        static readonly Dictionary<uint, NetworkIdentity> spawned = new Dictionary<uint, NetworkIdentity>();
        NetworkInstanceId id;

        /// <summary>Given on first use, one per identity (a copy gets its own).</summary>
        public NetworkInstanceId netId
        {
            get
            {
                if (id.IsEmpty() || !spawned.TryGetValue(id.Value, out NetworkIdentity owner) || owner != this)
                {
                    id = new NetworkInstanceId(++lastId);
                    spawned[id.Value] = this;
                }
                return id;
            }
        }

        internal static GameObject Find(NetworkInstanceId netId)
            => spawned.TryGetValue(netId.Value, out NetworkIdentity identity) && identity ? identity.gameObject : null;

        public bool isServer => true;
        public bool isClient => true;
        public bool hasAuthority => true;
        public bool isLocalPlayer => false;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => true;
        public bool isClient => true;
        public bool hasAuthority => true;
        public bool isLocalPlayer => false;
        public uint syncVarDirtyBits { get; private set; }
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public NetworkInstanceId netId => netIdentity ? netIdentity.netId : default;
        public void SetDirtyBit(uint dirtyBit) => syncVarDirtyBits |= dirtyBit;
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;

        public NetworkWriter() { w = new BinaryWriter(stream, Encoding.UTF8); }
        public short Position => (short)stream.Position;
        public byte[] ToArray() => stream.ToArray();

        public void Write(byte value) => w.Write(value);
        public void Write(bool value) => w.Write(value);
        public void Write(short value) => w.Write(value);
        public void Write(ushort value) => w.Write(value);
        public void Write(int value) => w.Write(value);
        public void Write(uint value) => w.Write(value);
        public void Write(long value) => w.Write(value);
        public void Write(ulong value) => w.Write(value);
        public void Write(float value) => w.Write(value);
        public void Write(double value) => w.Write(value);
        public void Write(string value) { w.Write(value != null); if (value != null) w.Write(value); }
        public void Write(byte[] buffer, int count) => w.Write(buffer, 0, count);
        public void Write(Vector2 value) { Write(value.x); Write(value.y); }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(Color value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }
        public void Write(NetworkInstanceId value) => WritePackedUInt32(value.Value);
        public void Write(NetworkIdentity value) => Write(value ? value.netId : default);
        public void Write(GameObject value) => Write(value ? value.GetComponent<NetworkIdentity>() : null);

        public void WritePackedUInt32(uint value)
        {
            do { byte b = (byte)(value & 0x7F); value >>= 7; w.Write(value != 0 ? (byte)(b | 0x80) : b); } while (value != 0);
        }

        public void WritePackedUInt64(ulong value)
        {
            do { byte b = (byte)(value & 0x7F); value >>= 7; w.Write(value != 0 ? (byte)(b | 0x80) : b); } while (value != 0);
        }
    }

    public class NetworkReader
    {
        readonly BinaryReader r;

        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8); }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
        public uint Position => (uint)r.BaseStream.Position;

        public byte ReadByte() => r.ReadByte();
        public bool ReadBoolean() => r.ReadBoolean();
        public short ReadInt16() => r.ReadInt16();
        public ushort ReadUInt16() => r.ReadUInt16();
        public int ReadInt32() => r.ReadInt32();
        public uint ReadUInt32() => r.ReadUInt32();
        public long ReadInt64() => r.ReadInt64();
        public ulong ReadUInt64() => r.ReadUInt64();
        public float ReadSingle() => r.ReadSingle();
        public double ReadDouble() => r.ReadDouble();
        public string ReadString() => r.ReadBoolean() ? r.ReadString() : null;
        public byte[] ReadBytes(int count) => r.ReadBytes(count);
        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color ReadColor() => new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
        public GameObject ReadGameObject() => NetworkIdentity.Find(ReadNetworkId());
        public NetworkIdentity ReadNetworkIdentity() { GameObject go = ReadGameObject(); return go ? go.GetComponent<NetworkIdentity>() : null; }

        public uint ReadPackedUInt32() => (uint)ReadPackedUInt64();

        public ulong ReadPackedUInt64()
        {
            ulong value = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte b = r.ReadByte();
                value |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0) return value;
            }
        }
    }
}
