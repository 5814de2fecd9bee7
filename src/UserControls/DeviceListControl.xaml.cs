using System.Windows.Controls;
using RentaZo.Models;

namespace RentaZo.UserControls
{
    /// <summary>
    /// The devices to choose from, each shown with its image and name. The first device added
    /// is selected; a click selects another.
    /// </summary>
    public partial class DeviceListControl : UserControl
    {
        public delegate void ItemSizeChanged(int size);
        /// <summary>
        /// Raised with the new count each time an item is added.
        /// </summary>
        public event ItemSizeChanged onItemSizeChanged;

        public DeviceListControl()
        {
            InitializeComponent();
        }

        public void addItem(DeviceInfo item)
        {
            deviceList.Items.Add(item);
            if (deviceList.SelectedIndex < 0)
            {
                deviceList.SelectedIndex = 0;
            }
            onItemSizeChanged?.Invoke(deviceList.Items.Count);
        }

        public DeviceInfo selectedDevice()
        {
            return (DeviceInfo)deviceList.SelectedItem;
        }
    }
}
