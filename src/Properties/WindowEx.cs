namespace RentaZo.Properties {
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;

    class WindowEx {

        #region DLL

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hwnd, int index);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hwnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hwnd, int index, int newStyle);

        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(IntPtr hwnd, IntPtr hwndInsertAfter, int x, int y, int width, int height, uint flags);

        #endregion

        #region Vars

        private const int GwlExstyle = -20;

        private const int SwpFramechanged = 0x0020;
        private const int SwpNomove = 0x0002;
        private const int SwpNosize = 0x0001;
        private const int SwpNozorder = 0x0004;

        private const int WsExDlgmodalframe = 0x0001;

        public static readonly DependencyProperty ShowIconProperty =

            DependencyProperty.RegisterAttached(

                "ShowIcon", 

                typeof(bool), 

                typeof(WindowEx),

                new FrameworkPropertyMetadata(true, (d, e) => {

                        // The cast limits this property to Window; set false on any other element
                        // it throws InvalidCastException. Setting true adds no handler.
                        if (!(bool)e.NewValue)
                            RemoveIcon((Window)d);
                })
            );

        #endregion


        public static bool GetShowIcon(UIElement element)

        {

            return (bool)element.GetValue(ShowIconProperty);

        }

        public static void RemoveIcon(Window window) {

            // The native handle does not exist until SourceInitialized, so the style change waits
            // for that event. Set the property before the window is shown; otherwise the event has
            // already fired and this handler never runs. A ShowIcon set back to true by then wins.
            window.SourceInitialized += (d, e) => {

                if (GetShowIcon(window))
                    return;

                IntPtr hwnd = new WindowInteropHelper(window).Handle;

                int value = GetWindowLong(hwnd, GwlExstyle);

                // Adding the dialog-modal-frame extended style removes the icon from the title
                // bar.
                SetWindowLong(hwnd, GwlExstyle, value | WsExDlgmodalframe);
                
                // A frame style change only takes effect after SetWindowPos with SWP_FRAMECHANGED.
                // The other flags keep the window's position, size and z-order as they are.
                SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SwpNomove | SwpNosize | SwpNozorder | SwpFramechanged);

            };
        }

        public static void SetShowIcon(UIElement element, bool value)

        {

            element.SetValue(ShowIconProperty, value);

        }
    }
}
