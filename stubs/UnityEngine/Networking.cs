// Stand-in for the Unity engine: UnityEngine.Networking (UNet) for a lone host that is both server and client.
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active { get; } = true;
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter w;

        public NetworkWriter() { w = new BinaryWriter(stream, Encoding.UTF8); }
        public byte[] ToArray() => stream.ToArray();
        public void Write(byte value) => w.Write(value);
        public void Write(float value) => w.Write(value);
        public void Write(string value) { w.Write(value != null); if (value != null) w.Write(value); }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
    }

    public class NetworkReader
    {
        readonly BinaryReader r;

        public NetworkReader(byte[] buffer) { r = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8); }
        public byte ReadByte() => r.ReadByte();
        public float ReadSingle() => r.ReadSingle();
        public string ReadString() => r.ReadBoolean() ? r.ReadString() : null;
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
    }
}
