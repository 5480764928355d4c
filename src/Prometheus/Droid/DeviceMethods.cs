/*
 * Implements IDeviceMethods on Android, where CloseApp kills the current process.
 */
using Android.OS;
using Prometheus.Core.Entities;

namespace Prometheus.Droid;
public class DeviceMethods : IDeviceMethods
{
    public void CloseApp()
    {
        Process.KillProcess(Process.MyPid());
    }
}
