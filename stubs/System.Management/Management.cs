/*
 * Stand-in for System.Management off Windows, where WMI does not exist and the package throws
 * PlatformNotSupportedException. It holds only the members that src/Helpers/USB.cs uses, and it
 * stands in for the M3 on the USB port: the M3 is plugged in while the file device/usb exists
 * beside the program (the device folder of stubs/adb/adb.exe). Create that file to plug the M3 in,
 * delete it to pull it out.
 */
namespace System.Management
{
    /// <summary>
    /// 替代品中的 USB 端口：device/usb 存在时 M3 已插入
    /// </summary>
    internal static class M3UsbPort
    {
        public static bool PluggedIn => File.Exists(Path.Combine(AppContext.BaseDirectory, "device", "usb"));

        /// <summary>
        /// 插入的 M3 对应的即插即用设备
        /// </summary>
        public static ManagementBaseObject Device() =>
            new ManagementBaseObject("Win32_PnPEntity", new Dictionary<string, object> { ["DeviceID"] = @"USB\VID_2207&PID_0006\M3STANDIN" });
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// 事件参数
    /// </summary>
    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent) => NewEvent = newEvent;

        public ManagementBaseObject NewEvent { get; }
    }

    /// <summary>
    /// 管理对象：类名与属性
    /// </summary>
    public class ManagementBaseObject : IDisposable
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(string className, Dictionary<string, object> properties)
        {
            ClassPath = new ManagementPath(className);
            this.properties = properties;
        }

        public object this[string propertyName] => properties.TryGetValue(propertyName, out var value) ? value : null;

        public ManagementPath ClassPath { get; }

        public void Dispose() { }
    }

    public class ManagementPath
    {
        internal ManagementPath(string className) => ClassName = className;

        public string ClassName { get; }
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
        public WqlEventQuery(string eventClassName, TimeSpan withinInterval, string condition)
        {
            EventClassName = eventClassName;
            WithinInterval = withinInterval;
        }

        internal string EventClassName { get; }

        internal TimeSpan WithinInterval { get; }
    }

    /// <summary>
    /// 事件监视器：每隔 WithinInterval 检查一次 M3 是否插入，
    /// __InstanceCreationEvent 在插入时、__InstanceDeletionEvent 在拔出时触发 EventArrived
    /// </summary>
    public class ManagementEventWatcher : IDisposable
    {
        private readonly WqlEventQuery query;
        private readonly object gate = new object();
        private Timer timer;
        private bool wasPluggedIn;

        public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query) => this.query = query;

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            lock (gate)
            {
                wasPluggedIn = M3UsbPort.PluggedIn;
                timer = new Timer(_ => Check(), null, query.WithinInterval, query.WithinInterval);
            }
        }

        private void Check()
        {
            lock (gate)
            {
                bool pluggedIn = M3UsbPort.PluggedIn;

                if (timer == null || pluggedIn == wasPluggedIn) return;

                wasPluggedIn = pluggedIn;

                if (pluggedIn != (query.EventClassName == "__InstanceCreationEvent")) return;

                var newEvent = new ManagementBaseObject(query.EventClassName, new Dictionary<string, object> { ["TargetInstance"] = M3UsbPort.Device() });
                EventArrived?.Invoke(this, new EventArrivedEventArgs(newEvent));
            }
        }

        public void Stop()
        {
            lock (gate)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        public void Dispose() => Stop();
    }

    /// <summary>
    /// 查询器：M3 插入时有一个即插即用设备
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        public ManagementObjectSearcher(string queryString) { }

        public ManagementObjectCollection Get() => new ManagementObjectCollection(M3UsbPort.PluggedIn ? 1 : 0);

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IDisposable
    {
        internal ManagementObjectCollection(int count) => Count = count;

        public int Count { get; }

        public void Dispose() { }
    }
}
