// Stands in for the engine's legacy master-server HostData: src only declares a field of it.
namespace UnityEngine
{
    public sealed class HostData { }
}
