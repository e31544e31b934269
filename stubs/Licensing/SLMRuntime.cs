// Stand-in for the licensing runtime: no licence can be had here, so every protected call is refused.
using System;

namespace Microsoft.Licensing
{
    public static class SLMRuntime
    {
        public static object ExecuteMethod(object instance, string methodId, string version, object[] args, object typeArgs, object reserved)
        {
            throw new UnauthorizedAccessException("The licence for this function is not granted.");
        }
    }
}
