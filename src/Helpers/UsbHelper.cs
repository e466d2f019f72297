/*
 * Keeps one app-wide flag for whether the M3 device is connected. It starts from a one-shot WMI
 * query, then watches plug and unplug events polled every second. Subscribers to ConnectChanged,
 * such as Global, receive each new state.
 */
using System;
using System.Management;

namespace RALNOVIA.M3App.Helpers
{
    internal class UsbHelper
    {
        public static UsbHelper Instance => lazy.Value;        
        public bool UsbIsConnected { get; private set; }
        public event Action<bool> ConnectChanged;

        private static readonly Lazy<UsbHelper> lazy = 
            new Lazy<UsbHelper>(() => new UsbHelper());

        public UsbHelper()
        {
            // Read before the watchers start, so a device plugged in between these lines is seen
            // only on the next event.
            UsbIsConnected = USB.HasM3UsbDevice();
            usb = new USB();
            // The return value is ignored; if setup fails, UsbIsConnected keeps its starting value
            // and never changes.
            usb.AddUSBEventWatcher(USBInsertEventHandler, USBRemoveEventHandler, new TimeSpan(0, 0, 1));
        }             

        private USB usb;

        /// <summary>
        /// Runs on the WMI event thread. Any exception, including one from a subscriber, is
        /// swallowed here.
        /// </summary>
        private void USBInsertEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                if(USB.USBIsM3Device(e))
                {
                    OnConnectChanged(true);
                }
            }
            catch { }
        }

        private void USBRemoveEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                if (USB.USBIsM3Device(e))
                {
                    OnConnectChanged(false);
                }
            }
            catch { }
        }

        /// <summary>
        /// Raises the event even when the state is unchanged, for example on two inserts in a row.
        /// </summary>
        private void OnConnectChanged(bool isConnected)
        {
            UsbIsConnected = isConnected;
            ConnectChanged?.Invoke(UsbIsConnected);
        }
    }
}
