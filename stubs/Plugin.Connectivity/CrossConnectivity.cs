// Stand-in for Plugin.Connectivity (not served here): the device is connected unless
// RENRALIX_SIN_INTERNET=1.
using System;

namespace Plugin.Connectivity.Abstractions
{
    public class Conectividad
    {
        public bool IsConnected => Environment.GetEnvironmentVariable("RENRALIX_SIN_INTERNET") != "1";
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Abstractions.Conectividad Current { get; } = new Abstractions.Conectividad();
    }
}
