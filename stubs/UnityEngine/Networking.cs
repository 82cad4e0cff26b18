// Stand-in for the Unity engine: UnityEngine.Networking (UNet) for a lone host that is both server and client.
namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active { get; } = true;
    }

    // A lone host sends no state, so nothing here makes a writer or reader: these are the members
    // the states' OnSerialize and OnDeserialize call.
    public abstract class NetworkWriter
    {
        public abstract void Write(byte value);
        public abstract void Write(string value);
        public abstract void Write(Vector3 value);
    }

    public abstract class NetworkReader
    {
        public abstract byte ReadByte();
        public abstract string ReadString();
        public abstract Vector3 ReadVector3();
    }
}
