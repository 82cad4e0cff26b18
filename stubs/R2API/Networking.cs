// Stand-in for R2API.Networking: the namespaces src imports (it calls none of their members).
namespace R2API.Networking
{
    public static class NetworkingAPI
    {
    }
}

namespace R2API.Networking.Interfaces
{
    public interface INetMessage
    {
    }
}
