// Stand-in for SharpDX.DirectSound, which NuGet does not serve here: only the device list that
// T38A enumerates. A sound device is a device, so this stand-in lists none.
namespace SharpDX.DirectSound
{
    using System.Collections.Generic;

    public class DeviceInformation
    {
    }

    public class DirectSound
    {
        public static List<DeviceInformation> GetDevices()
        {
            return new List<DeviceInformation>();
        }
    }
}
