/*
 * Wraps another USB-CAN driver so that every call into it runs under one private lock, letting
 * several threads share the driver without overlapping calls. Each member passes its arguments
 * through, including ref and out values, and returns the inner result before releasing the lock.
 */
using Pritatia.Efi.UsbCan;
using static Pritatia.Efi.UsbCan.UsbCanDriver;

namespace Pritatia.Efi.Comms.Transport.Can
{
    /// <summary>
    /// Driver wrapper to ensure non-reentrant access to the driver level code
    /// </summary>
    internal class SyncDriver : IUsbCanDriver
    {
        /// <summary>
        /// Guards every inner call. A C# lock is reentrant, so a nested call on the same thread
        /// does not deadlock. Any slow inner call blocks all other threads until it returns.
        /// </summary>
        object _driverLock;
        IUsbCanDriver _nonReentrantDriver;

        internal SyncDriver(IUsbCanDriver driver)
        {
            this._driverLock = new();
            this._nonReentrantDriver = driver;
        }

        /// <summary>
        /// The inner driver fills in ref timing while the lock is held, so the caller gets a
        /// complete result.
        /// </summary>
        public uint CalculateBitRate(ref usbcan_timing_settings_t timing)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.CalculateBitRate(ref timing));
            }
        }

        /// <summary>
        /// Disposes the inner driver if it is disposable and then drops it, so no other member may
        /// be called afterwards.
        /// </summary>
        public void Dispose()
        {
            lock (_driverLock)
            {
                if (this._nonReentrantDriver is IDisposable d)
                {
                    d.Dispose();
                }
                _nonReentrantDriver = null!;
            }
        }

        public bool EnterBootloader()
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.EnterBootloader());
            }
        }

        public uint GetBitRate()
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.GetBitRate());
            }
        }

        public bool GetBitTiming(ref usbcan_timing_settings_t timing)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.GetBitTiming(ref timing));
            }
        }

        public uint GetDriverVersion()
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.GetDriverVersion());
            }
        }

        /// <summary>
        /// The inner driver assigns filter inside the lock, and it reaches the caller through out.
        /// </summary>
        public bool GetFilter(ushort index, out usbcan_filter_def_t filter)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.GetFilter(index, out filter));
            }
        }

        public uint GetFirmwareVersion()
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.GetFirmwareVersion());
            }
        }

        public uint GetLastError()
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.GetLastError());
            }
        }

        /// <summary>
        /// Init and Open take the same lock as Read, so a read cannot overlap device setup.
        /// </summary>
        public void Init()
        {
            lock (_driverLock)
            {
                this._nonReentrantDriver.Init();
            }
        }

        public bool IsOpen()
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.IsOpen());
            }
        }

        public uint ListDevices(ref string[] devices)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.ListDevices(ref devices));
            }
        }

        public bool Open()
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.Open());
            }
        }

        public bool Open(string deviceString)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.Open(deviceString));
            }
        }

        /// <summary>
        /// The lock covers only one read. Writes from other threads can therefore run between the
        /// frames of a drain loop.
        /// </summary>
        public bool Read(ref CanFrame frameInfo, byte[] data)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.Read(ref frameInfo, data));
            }
        }

        public bool Read(ref uint id, byte[] data, int offset, ref byte length)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.Read(ref id, data, offset, ref length));
            }
        }

        /// <summary>
        /// Bit-rate and timing changes also wait for any read or write already in progress.
        /// </summary>
        public bool SetBitRate(uint rate)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.SetBitRate(rate));
            }
        }

        public bool SetBitTiming(ref usbcan_timing_settings_t timing)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.SetBitTiming(ref timing));
            }
        }

        public bool SetFilter(ushort index, ref usbcan_filter_def_t filter)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.SetFilter(index, ref filter));
            }
        }

        public bool SetTimeout()
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.SetTimeout());
            }
        }

        /// <summary>
        /// Each Write overload forwards a single call. When a message is sent as several Write
        /// calls, frames from other threads can fall between them, because the lock is released
        /// after each call.
        /// </summary>
        public bool Write(uint id, bool ide, bool rtr, byte[] data)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.Write(id, ide, rtr, data));
            }
        }

        public bool Write(uint id, byte[] data, int offset, byte count)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.Write(id, data, offset, count));
            }
        }
        public bool Write(uint id, byte[] data)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.Write(id, data));
            }
        }

        public bool Write(uint id, bool ide, bool rtr, byte[] data, int offset, byte length)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.Write(id, ide, rtr, data, offset, length));
            }
        }

        public bool Write(uint id)
        {
            lock (_driverLock)
            {
                return (this._nonReentrantDriver.Write(id));
            }
        }
    }
}
