// Stand-in for Plugin.DeviceInfo (not served here): the app version is the running program's.
using System.Reflection;

namespace Plugin.DeviceInfo
{
    public class InformacionDispositivo
    {
        public string AppVersion => Assembly.GetEntryAssembly()?.GetName().Version?.ToString();
    }

    public static class CrossDeviceInfo
    {
        public static InformacionDispositivo Current { get; } = new InformacionDispositivo();
    }
}
