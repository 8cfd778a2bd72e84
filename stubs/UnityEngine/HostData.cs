// Stands in for the engine's legacy master-server host record (UnityEngine.HostData), which src/
// only declares a field of.
namespace UnityEngine
{
    public class HostData { }
}
