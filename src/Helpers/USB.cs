/*
 * Watches for plug and unplug events using WMI queries on Win32_PnPEntity. WMI polls at the given
 * interval and raises EventArrived on its own thread. USBIsM3Device filters an event down to the
 * M3 device by its USB vendor and product IDs (2207 and 0006). HasM3UsbDevice answers the same
 * question for the current moment with a one-shot query, which UsbHelper uses as its starting
 * state. Each watcher is kept in a field so RemoveUSBEventWatcher can stop and dispose it.
 */
using System;
using System.Management;

namespace RALNOVIA.M3App.Helpers
{
    internal class USB
    {
        private ManagementEventWatcher insertWatcher;
        private ManagementEventWatcher removeWatcher;

        /// <summary>
        /// 添加USB事件监视器
        /// </summary>
        /// <param name="usbInsertHandler">usb插入事件处理器</param>
        /// <param name="usbRemoveHandler">usb拔出事件处理器</param>
        /// <param name="withinInterval">设置检查USB设备的时间间隔</param>
        /// <returns></returns>
        public bool AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
        {
            try
            {
                // EnablePrivileges turns on the caller's privileges for WMI calls made through
                // this scope.
                ManagementScope managementScope = new ManagementScope("root\\CIMV2")
                {
                    Options =
                    {
                        EnablePrivileges = true
                    }
                };

                if (usbInsertHandler != null)
                {
                    // WITHIN polling fires for every PnP entity, not only USB devices, so handlers
                    // must filter each event themselves.
                    WqlEventQuery insertQuery = new WqlEventQuery("__InstanceCreationEvent", withinInterval,
                        "TargetInstance isa 'Win32_PnPEntity'");

                    insertWatcher = new ManagementEventWatcher(managementScope, insertQuery);
                    insertWatcher.EventArrived += usbInsertHandler;
                    insertWatcher.Start();
                }

                if (usbRemoveHandler != null)
                {
                    WqlEventQuery removeQuery = new WqlEventQuery("__InstanceDeletionEvent", withinInterval,
                        "TargetInstance isa 'Win32_PnPEntity'");

                    removeWatcher = new ManagementEventWatcher(managementScope, removeQuery);
                    removeWatcher.EventArrived += usbRemoveHandler;
                    removeWatcher.Start();
                }

                // Also returns true when both handlers are null and nothing was started.
                return true;
            }
            catch (Exception)
            {
                // Stops whichever watcher had already started before the failure, so no
                // half-set-up state is left.
                RemoveUSBEventWatcher();

                return false;
            }
        }

        /// <summary>
        /// 移除USB事件监视器
        /// </summary>
        public void RemoveUSBEventWatcher()
        {
            try
            {
                if (insertWatcher != null)
                {
                    insertWatcher.Stop();
                    insertWatcher.Dispose();
                    insertWatcher = null;
                }

                if (removeWatcher != null)
                {
                    removeWatcher.Stop();
                    removeWatcher.Dispose();
                    removeWatcher = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 检查USB是否是M3设备
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static bool USBIsM3Device(EventArrivedEventArgs e)
        {
            // Declared outside the try so the finally block can dispose it on every return path.
            ManagementBaseObject instance = null;

            try
            {
                instance = e.NewEvent["TargetInstance"] as ManagementBaseObject;

                if (instance != null && instance.ClassPath.ClassName == "Win32_PnPEntity")
                {
                    string deviceId = Convert.ToString(instance["DeviceID"]);

                    // The trailing backslash limits the match to the device node itself.
                    // "USB\VID_2207&PID_0006\123" matches, but "USB\VID_2207&PID_0006&MI_00\..."
                    // does not.
                    if (!string.IsNullOrEmpty(deviceId) && deviceId.StartsWith(@"USB\VID_2207&PID_0006\"))
                    {
                        return true;
                    }

                    return false;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                instance?.Dispose();
            }
        }

        /// <summary>
        /// 检查USB是否有M3设备连接
        /// </summary>
        /// <returns></returns>
        public static bool HasM3UsbDevice()
        {
            // The LIKE pattern with % wildcards matches any DeviceID that starts with USB and
            // contains the ID pair anywhere, which is broader than the prefix test above. WMI
            // errors are not caught here.
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE DeviceID LIKE 'USB%VID_2207&PID_0006%'"))
            using (var collection = searcher.Get())
            {
                return collection.Count > 0;
            }
        }
    }
}
