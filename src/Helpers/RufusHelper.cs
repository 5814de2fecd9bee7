using System.Runtime.InteropServices;
using System.Threading;

namespace RentaZo.Helpers
{
    /// <summary>
    /// Drives the native USB formatting engine "rufus". Its callbacks come on the engine's
    /// threads; each event is posted to the thread that created the helper (the UI thread).
    /// </summary>
    public class RufusHelper
    {
        public delegate void DeviceList(string name, string label, int index);
        /// <summary>
        /// name reads "label (E:)", or "Multiple partitions (E: F:)".
        /// </summary>
        public event DeviceList OnDeviceList;

        public delegate void GetDeviceFinish();
        public event GetDeviceFinish OnGetDeviceFinish;

        public delegate void DeviceChanged();
        public event DeviceChanged OnDeviceChanged;

        public delegate void Volume(string volume);
        /// <summary>
        /// volume is the bare drive letter, "E".
        /// </summary>
        public event Volume OnDeviceRemoved;
        public event Volume OnFormatDone;

        public delegate void FormatError(string msg, int id);
        public event FormatError OnFormatError;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NativeDeviceList(string name, string label, int index);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NativeNotify();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NativeVolume(string volume);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void NativeFormatError(string msg, int id);

        [DllImport("rufus", CallingConvention = CallingConvention.Cdecl)]
        private static extern void rufus_init(NativeDeviceList onDeviceList, NativeNotify onGetDeviceFinish, NativeNotify onDeviceChanged,
            NativeVolume onDeviceRemoved, NativeVolume onFormatDone, NativeFormatError onFormatError);

        [DllImport("rufus", CallingConvention = CallingConvention.Cdecl)]
        private static extern void rufus_get_devices();

        [DllImport("rufus", CallingConvention = CallingConvention.Cdecl)]
        private static extern int rufus_format(int index, int type);

        private static RufusHelper mInstance;
        private static readonly object mLock = new object();

        private readonly SynchronizationContext mContext;
        // Held by the instance, which lives as long as the process, so the engine's function
        // pointers stay valid.
        private readonly NativeDeviceList mDeviceList;
        private readonly NativeNotify mGetDeviceFinish;
        private readonly NativeNotify mDeviceChanged;
        private readonly NativeVolume mDeviceRemoved;
        private readonly NativeVolume mFormatDone;
        private readonly NativeFormatError mFormatError;

        public static RufusHelper GetInstance()
        {
            lock (mLock)
            {
                if (mInstance == null)
                {
                    mInstance = new RufusHelper();
                }
                return mInstance;
            }
        }

        private RufusHelper()
        {
            mContext = SynchronizationContext.Current ?? new SynchronizationContext();
            mDeviceList = (name, label, index) => post(() => OnDeviceList?.Invoke(name, label, index));
            mGetDeviceFinish = () => post(() => OnGetDeviceFinish?.Invoke());
            mDeviceChanged = () => post(() => OnDeviceChanged?.Invoke());
            mDeviceRemoved = volume => post(() => OnDeviceRemoved?.Invoke(volume));
            mFormatDone = volume => post(() => OnFormatDone?.Invoke(volume));
            mFormatError = (msg, id) => post(() => OnFormatError?.Invoke(msg, id));
            rufus_init(mDeviceList, mGetDeviceFinish, mDeviceChanged, mDeviceRemoved, mFormatDone, mFormatError);
        }

        private void post(System.Action action)
        {
            mContext.Post(state => action(), null);
        }

        /// <summary>
        /// Lists the removable drives through OnDeviceList, then raises OnGetDeviceFinish.
        /// </summary>
        public void GetDevices()
        {
            rufus_get_devices();
        }

        /// <summary>
        /// type 1 is FAT32, 4 is exFAT. Returns 0 when the format could not start; the result
        /// comes through OnFormatDone or OnFormatError.
        /// </summary>
        public int Format(int index, int type)
        {
            return rufus_format(index, type);
        }
    }
}
