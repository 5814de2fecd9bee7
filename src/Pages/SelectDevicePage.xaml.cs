/*
 * Builds a list of devices and handles the Next button. When Next is pressed, the chosen device,
 * its version list and its firmware item are saved in the shared App storage, and the host is
 * asked to switch to the firmware page. makeDeviceList runs from the constructor and fills
 * deviceView either with one built-in entry or with entries fetched from Config. The Next button
 * is enabled only while that view reports at least one item. The Next path runs nextClick,
 * getVersionList, selectDeviceVersions, getFwData and showPopup in turn, and each one writes to
 * storage what the next one reads. A failed firmware lookup ends with an error dialog and no page
 * change.
 */
using RentaZo.Helpers;
using RentaZo.Models;
using RentaZo.UserControls;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Windows;
using System.Windows.Controls;

namespace RentaZo.Pages
{
    /// <summary>
    /// SelectDevicePage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SelectDevicePage : Page, IPage
    {
        /// <summary>
        /// Device taken from deviceView on Next; showPopup reloads it from storage.deviceInfo,
        /// which selectDeviceName set to the same object.
        /// </summary>
        DeviceInfo selectedDevice;

        /// <summary>
        /// Raised to ask the host window to show another page; getFwData raises it with
        /// SELECT_FIRMWARE.
        /// </summary>
        public event MainWindow.ChangePage OnChangePage;

        public SelectDevicePage()
        {
            this.InitializeComponent();

            // Subscribed before the list is filled so that every added item updates the Next
            // button.
            this.deviceView.onItemSizeChanged += this.DeviceView_SizeChanged;

            this.versionString.Text = BuildConfig.getVersionString();
            // Not awaited, so the constructor returns before any item is added, and items appear
            // as the Config calls complete.
            this.makeDeviceList();
        }

        private void DeviceView_SizeChanged(int size)
        {
            this.nextBtn.IsEnabled = (size > 0);
        }

        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
        }

        private async void makeDeviceList()
        {
            AppItem appItem = await Config.GetAppItem();

            // When AppItem.Version is below 10003, the list gets one fixed device entry with its
            // release note pages; otherwise the device list is loaded from Config.
            if (appItem.Version < 10003) {

                deviceView.addItem(new DeviceInfo
                {
                    Name = "Mstick",
                    Model = "mg-s01",
                    Image = "/Resources/img_stick.png",
                    Release_notes = new Dictionary<string, string>{
                        { "default", "http://releasenotes.example/mstick/s01_releasenotes_eng.htm" },
                        { "ko-KR", "http://releasenotes.example/mstick/s01_releasenotes_kor.htm" }
                    }
                });
            } else {
                List<string> devices = await Config.GetDeviceList();
                // Devices are fetched one at a time in list order, and entries that come back null
                // or fail isValid are skipped rather than shown.
                foreach (string dev in devices) {

                    DeviceInfo item = await Config.GetDeviceInfoItem(dev);
                    if (item != null && item.isValid()) {
                        deviceView.addItem(item);
                    }
                }
            }
        }

        public void requestDimming(bool isDimming) 
        {
            // Invoke runs the change on the UI thread, so dialogs can toggle the dim overlay from
            // any thread.
            this.Dispatcher.Invoke(() => { 
                dimming.Visibility = isDimming ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void nextClick(object sender, RoutedEventArgs e)
        {
            this.selectedDevice = deviceView.selectedDevice();
            // Stored before the version fetch because getFwData and showPopup read it back from
            // storage.
            this.selectDeviceName(this.selectedDevice);

            this.getVersionList();
        }

        private async void getVersionList()
        {
            List <Versions> vers = await Config.GetVersionList(this.selectedDevice.Model);
            selectDeviceVersions(vers);
        }

        private void selectDeviceName(DeviceInfo item)
        {
            App.getStorage().deviceInfo = item;
        }

        async void getFwData()
        {
            // An empty version list, such as a failed fetch, gives no item and the error dialog.
            DeviceFwItem item = App.getStorage().versionList.Count > 0 ? await Config.GetDeviceFwItem(this.selectedDevice.Model, App.getStorage().versionList[0].Version) : null;

            Log.d("getFwData", item == null ? null : item.ToString());

            if (DeviceFwItem.isValid(item))
            {
                // The Recovery firmware is used when present, otherwise the Normal item;
                // SelectFirmwarePage later reads this item's Force_format flag.
                App.getStorage().fwItem = item.Recovery != null ? item.Recovery : item.Normal;
            }
            else
            {
                UserControls.DialogCancelOk dlg = new UserControls.DialogCancelOk();
                dlg.Owner = Window.GetWindow(this);
                dlg.onRequestDimming += this.requestDimming;
                dlg.onButtonClick += (confirm) => { };
                dlg.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_NETERROR"])
                .setBlueText(LocalStringResource.GetInstance()["STR_TEXT_PU_ERRORCODE"].Replace("[Error code]", Error.ERR_INVALID_DEVICE_FW_ITEM.ToString()))
                .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_NETERROR"])
                .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_OK"])
                .ShowDialog();

                // Returning here keeps the user on this page after the dialog closes.
                return;
            }

            // The page change is requested first; showPopup then reads the fwItem stored just
            // above.
            this.OnChangePage(PAGE_ID.SELECT_FIRMWARE);
            this.showPopup();
        }

        private void selectDeviceVersions(List<Versions> ver)
        {
            // Must be stored before getFwData, which reads versionList[0] as the version to fetch.
            App.getStorage().versionList = ver;  //로컬에 저장
            getFwData();
        }

        private void showPopup()
        {
            Storage storage = App.getStorage();
            this.selectedDevice = storage.deviceInfo;
            //FW 강제 포맷 일경우 팝업 노출
            if (storage.fwItem.Force_format)
            {
                // Shown only when the chosen firmware requires a forced format; both texts replace
                // "[Product Name]" with the device name.
                DialogCancelOk dlg = new DialogCancelOk();
                dlg.Owner = Window.GetWindow(this);
                dlg.onRequestDimming += this.requestDimming;
                dlg.onButtonClick += (confirm) => { };
                dlg.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_IRF"])
                .setBlueText(LocalStringResource.GetInstance()["STR_TEXT_PU_IRF_1"].Replace("[Product Name]", this.selectedDevice.Name))
                .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_IRF_2"].Replace("[Product Name]", this.selectedDevice.Name))
                .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_OK"])
                .ShowDialog();
            }
        }
    }
}
