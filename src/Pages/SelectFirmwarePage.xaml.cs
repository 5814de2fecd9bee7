/*
 * Shows the device and firmware chosen on the device page, reading them from App storage. It lets
 * the user choose between updating and clearing all data before moving on to media selection. The
 * constructor needs storage.deviceInfo, a non-empty versionList and fwItem to be set already. When
 * fwItem requires a forced format, the clear-all box is locked on. Next stores update as the
 * inverse of the clear-all box, Back returns to device selection, and the release notes button
 * opens the page for the current culture.
 */
using RentaZo.Helpers;
using RentaZo.Models;
using RentaZo.UserControls;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Net.Http;
using System.Net.Http.Headers;


namespace RentaZo.Pages
{
    /// <summary>
    /// SelectFirmwarePage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SelectFirmwarePage : Page, IPage
    {
        DeviceInfo selectedDevice;

        public event MainWindow.ChangePage OnChangePage;

        public SelectFirmwarePage()
        {
            InitializeComponent();

            this.versionString.Text = BuildConfig.getVersionString();

            Storage storage = App.getStorage();
            this.selectedDevice = storage.deviceInfo; 
            this.device.Text = "[" + this.selectedDevice.Name + "]";
            // Shows the first entry of the stored version list, the same entry used to fetch
            // fwItem.
            this.version.Text = LocalStringResource.GetInstance()["STR_TEXT_SF_VERSION"] + storage.versionList[0].Version;
            // The caution texts come from the XAML with a "[Product Name]" placeholder, which is
            // replaced with the device name.
            this.caution.Text = this.caution.Text.Replace("[Product Name]", this.selectedDevice.Name);
            this.caution2.Text = this.caution2.Text.Replace("[Product Name]", this.selectedDevice.Name);

            // For a forced format the box is checked and disabled, so nextClick always stores
            // update as false, and the second caution is shown.
            if (storage.fwItem.Force_format) {
                this.clearAll.IsChecked = true;
                this.clearAll.IsEnabled = false;
                this.caution2.Visibility = Visibility.Visible;
                return;
            }

            this.clearAll.IsChecked = false;
            this.clearAll.IsEnabled = true;
            this.caution2.Visibility = Visibility.Collapsed;

            return;
        }

        public void requestDimming(bool isDimming)
        {
            this.Dispatcher.Invoke(()=> {
                this.dimming.Visibility = isDimming ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
        }

        private void nextClick(object sender, RoutedEventArgs e)
        {
            // A checked clear-all box means a full install: checked gives update false, unchecked
            // gives update true.
            App.getStorage().update = (!this.clearAll.IsChecked.Value );
            this.OnChangePage(PAGE_ID.SELECT_MEDIA);
        }

        private void backClick(object sender, RoutedEventArgs e)
        {
            this.OnChangePage(PAGE_ID.SELECT_DEVICE);
        }

        private void notes_Click(object sender, RoutedEventArgs e)
        {
            this.showReleaseNotes(this.selectedDevice);
        }

        private void showReleaseNotes(DeviceInfo item)
        {
            // Uses the release note entry for the current culture key, such as "ko-KR", and falls
            // back to the "default" entry for any other culture.
            Process.Start(new ProcessStartInfo {
                FileName = item.Release_notes.ContainsKey(LocalStringResource.GetInstance().CurrentCulture) ? item.Release_notes[LocalStringResource.GetInstance().CurrentCulture] : item.Release_notes["default"],
                CreateNoWindow = true
            });
        }

        async void getFwData()
        {
            // Fetches again for the first stored version; if the result is valid, it stores the
            // Recovery item and the update flag before going to media selection, as nextClick
            // does.
            DeviceFwItem item = await Config.GetDeviceFwItem(this.selectedDevice.Model, App.getStorage().versionList[0].Version);

            Log.d("getFwData", item == null ? null : item.ToString());

            if (DeviceFwItem.isValid(item))
            {
                //recovery
                bool isClear = this.clearAll.IsChecked.Value;

                Storage storage = App.getStorage();
                storage.fwItem = item.Recovery;
                storage.update = !isClear;

                this.OnChangePage(PAGE_ID.SELECT_MEDIA);
            }
            else
            {
                // The dialog text comes from localized strings with the error code placeholder
                // filled in, and the user stays on this page.
                UserControls.DialogCancelOk dlg = new UserControls.DialogCancelOk();
                dlg.Owner = Window.GetWindow(this);
                dlg.onRequestDimming += this.requestDimming;
                dlg.onButtonClick += (confirm) => { };
                dlg.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_NETERROR"])
                .setBlueText(LocalStringResource.GetInstance()["STR_TEXT_PU_ERRORCODE"].Replace("[Error code]", Error.ERR_INVALID_DEVICE_FW_ITEM.ToString()))
                .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_NETERROR"])
                .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_OK"])
                .ShowDialog();

            }
        }
    }
}
