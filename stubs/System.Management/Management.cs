/*
 * Stand-in for System.Management off Windows, where WMI does not exist and the package throws
 * PlatformNotSupportedException. It holds only the members that src/Helpers/USB.cs uses: no
 * plug-and-play device is present, watchers start and stop, and no event ever arrives.
 */
namespace System.Management
{
    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// 事件参数（替代品中从不产生）
    /// </summary>
    public class EventArrivedEventArgs : EventArgs
    {
        public ManagementBaseObject NewEvent { get; } = new ManagementBaseObject();
    }

    /// <summary>
    /// 管理对象，不带任何属性
    /// </summary>
    public class ManagementBaseObject : IDisposable
    {
        public object this[string propertyName] => null;

        public ManagementPath ClassPath { get; } = new ManagementPath();

        public void Dispose() { }
    }

    public class ManagementPath
    {
        public string ClassName { get; } = "";
    }

    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path) { }

        public ConnectionOptions Options { get; } = new ConnectionOptions();
    }

    public class WqlEventQuery
    {
        public WqlEventQuery(string eventClassName, TimeSpan withinInterval, string condition) { }
    }

    /// <summary>
    /// 事件监视器：可启动、停止，但没有事件到达
    /// </summary>
    public class ManagementEventWatcher : IDisposable
    {
        public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query) { }

        public event EventArrivedEventHandler EventArrived { add { } remove { } }

        public void Start() { }

        public void Stop() { }

        public void Dispose() { }
    }

    /// <summary>
    /// 查询器：没有即插即用设备
    /// </summary>
    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(string queryString) { }

        public ManagementObjectCollection Get() => new ManagementObjectCollection();
    }

    public class ManagementObjectCollection
    {
        public int Count => 0;
    }
}
