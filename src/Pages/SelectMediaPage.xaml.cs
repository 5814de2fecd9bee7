/*
 * Lists the drives that the shared RufusHelper reports, lets the user pick one, and checks local
 * free space and drive capacity against the firmware item in app storage. After the user confirms,
 * it starts a format on a worker thread. Helper events are attached on Loaded and detached on
 * Unloaded, so the page only reacts to device and format events while it is shown. The format
 * field holds the progress dialog, which is shared between the confirm handler, the worker's
 * failure path and the helper's done and error callbacks. Success stores the volume and moves to
 * the download page.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

using System.IO;
using RentaZo.UserControls;
using System.Windows;
using RentaZo.Helpers;
using RentaZo.Models;

namespace RentaZo.Pages
{
    /// <summary>
    /// Interaction logic for SelectMediaPage.xaml
    /// </summary>
    public partial class SelectMediaPage : Page, IPage
    {
        public event MainWindow.ChangePage OnChangePage;

        /// <summary>
        /// Singleton from GetInstance, so it can outlive this page; that is why every handler
        /// attached on Loaded is removed on Unloaded.
        /// </summary>
        RufusHelper rufusHelper;
        /// <summary>
        /// Progress dialog created only when the user confirms formatting; it stays null until
        /// then, which is why each close uses the null-conditional operator.
        /// </summary>
        FormatDialog format;
        int selectedIndex;

        public SelectMediaPage()
        {
            InitializeComponent();
            // Helper subscriptions are made in Loaded rather than here, so they can be paired with
            // removal in Unloaded each time the page is shown again.
            this.Loaded += SelectMediaPage_Loaded;
            this.Unloaded += SelectMediaPage_Unloaded;

            rufusHelper = RufusHelper.GetInstance();
            versionString.Text = BuildConfig.getVersionString();

            // Keeps the Next button in step with whether the list has any drives.
            usbList.OnItemChanged += UsbList_OnItemChanged;
            
        }

        private void SelectMediaPage_Loaded(object sender, RoutedEventArgs e)
        {
            rufusHelper.OnDeviceChanged += RufusHelper_OnDeviceChanged;
            rufusHelper.OnDeviceList += RufusHelper_OnDeviceList;
            rufusHelper.OnGetDeviceFinish += RufusHelper_OnGetDeviceFinish;

            rufusHelper.OnFormatDone += RufusHelper_OnFormatDone;
            rufusHelper.OnFormatError += RufusHelper_OnFormatError;

            // Starts a device query; its results arrive through the handlers attached just above.
            rufusHelper.GetDevices();
        }

        private void RufusHelper_OnGetDeviceFinish()
        {
            usbList.checkingStart();
        }

        /// <summary>
        /// Without these removals the singleton helper would keep a reference to this page and keep
        /// calling into it after navigation.
        /// </summary>
        private void SelectMediaPage_Unloaded(object sender, RoutedEventArgs e)
        {
            rufusHelper.OnDeviceChanged -= RufusHelper_OnDeviceChanged;
            rufusHelper.OnDeviceList -= RufusHelper_OnDeviceList;
            rufusHelper.OnGetDeviceFinish -= RufusHelper_OnGetDeviceFinish;

            rufusHelper.OnFormatDone -= RufusHelper_OnFormatDone;
            rufusHelper.OnFormatError -= RufusHelper_OnFormatError;
        }

        private void RufusHelper_OnDeviceChanged()
        {
            // The list is cleared before the query runs again, so drives that are still present
            // are not added twice.
            usbList.clear();
            rufusHelper.GetDevices();

        }

        private void RufusHelper_OnDeviceList(string name, string label, int index)
        {
            usbList.addItem(name, label, index);
        }

        


        #region FORMAT
        /// <summary>
        /// Signature matches doFormat so it can be run through asynchronous delegate invocation,
        /// off the UI thread.
        /// </summary>
        private delegate void FormatWork(int type, int index);
        private delegate void RemoveWork();

        /// <summary>
        /// The shown code is the error base plus the helper's id; for example, id 3 shows
        /// ERR_FORMAT_ERROR_BASE + 3. The progress dialog is closed first so the error dialog is
        /// not hidden behind it.
        /// </summary>
        private void RufusHelper_OnFormatError(string msg, int id)
        {
            format?.Close();

            DialogOkCancel dialog = new DialogOkCancel();
            dialog.Owner = Window.GetWindow(this);
            dialog.onRequestDimming += requestDimming;
            dialog.onButtonClick += (bool confirm) =>
            {
            };
            dialog.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_FORMATERROR"])
                .setBlueText(LocalStringResource.GetInstance()["STR_TEXT_PU_ERRORCODE"].Replace("[Error code]", (Error.ERR_FORMAT_ERROR_BASE + id).ToString()))
                .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_FORMATERROR"])
                .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_OK"])
                .ShowDialog();
            
        }

        private void RufusHelper_OnFormatDone(string volume)
        {
            format?.Close();
            // The volume is stored before navigating, so the next page can read it from app
            // storage.
            App.getStorage().volume = volume;
            OnChangePage.Invoke(PAGE_ID.DOWNLOAD);
        }
        #endregion

        private void UsbList_OnItemChanged(object sender, EventArgs e)
        {
            buttonNext.IsEnabled = usbList.Size > 0;
        }

        public void requestDimming(bool isDimming)
        {
            // Invoke runs synchronously on the UI thread, so dialogs and worker-thread code can
            // both request dimming safely.
            this.Dispatcher.Invoke(() =>
            {
                dimming.Visibility = isDimming ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private void nextClick(object sender, RoutedEventArgs e)
        {
            VolumeItemView selectedDrive = usbList.getSelected();
            checking(selectedDrive.Label, selectedDrive.Volume, selectedDrive.Index, selectedDrive.TotalSize);
        }

        private void backClick(object sender, RoutedEventArgs e)
        {
            
            OnChangePage.Invoke(PAGE_ID.SELECT_FIRMWARE);
        }

        /// <summary>
        /// Three gates run in order: local free space, then drive capacity, then a yes/no
        /// confirmation. A failed gate shows an OK dialog and returns without formatting.
        /// </summary>
        private void checking(string label, string volume, int index, long total)
        { 
            FwItem fwItem = App.getStorage().fwItem;
            const long exfat_minValue = 50000000L;

            selectedIndex = index;

            bool useExFat = false;
            string drive = Directory.GetCurrentDirectory();
            string variableDisk = Util.getVolumeLabel(drive);
            // The local need in bytes is Required_disk_size times 1,000,000 plus
            // Actual_content_size. The message shows Required_disk_size*3/1024 with integer
            // division, so a size of 4000 is shown as "11 GB".
            if (Util.GetAvailableSpace(Directory.GetCurrentDirectory()) < (fwItem.Required_disk_size*1000000 + fwItem.Actual_content_size))
            {
                DialogCancelOk dialog = new DialogCancelOk();
                dialog.Owner = Window.GetWindow(this);
                dialog.onRequestDimming += requestDimming;
                dialog.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_LOWLOCAL"])
                    .setBlueText(LocalStringResource.GetInstance()["STR_TEXT_PU_LOWLOCALVARIABLE"]
                        .Replace("[Drive Letter]", "(" + variableDisk + ":)").Replace("[Installation file size]", string.Format("{0:##} GB", (fwItem.Required_disk_size * 3 / 1024))))
                    .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_LOWLOCAL"])
                    .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_OK"])
                    .ShowDialog();
                return;
            }

            // Here the drive's total bytes are compared with Required_disk_size in units of
            // 1024*1024; for a size of 4000 that is 4,194,304,000 bytes.
            if (total < fwItem.Required_disk_size * 1024 * 1024)
            {
                DialogCancelOk dialog = new DialogCancelOk();
                dialog.Owner = Window.GetWindow(this);
                dialog.onRequestDimming += requestDimming;
                dialog.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_LOWUSB"])
                    .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_LOWUSB"])
                    .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_OK"])
                    .ShowDialog();
                return;
            }
            // Drives larger than 50,000,000 bytes qualify for type 4, but only when Format_type is
            // "any", compared without regard to case.
            if (total > exfat_minValue)
            {
                useExFat = true;
            }

            DialogOkCancel dialogOkCancel = new DialogOkCancel();
            dialogOkCancel.Owner = Window.GetWindow(this);
            dialogOkCancel.onRequestDimming += requestDimming;
            dialogOkCancel.onButtonClick += (confirm) =>
            {
                if (confirm) { 
                    format = new FormatDialog();
                    format.onRequestDimming += requestDimming;
                    format.Owner = Window.GetWindow(this);
                    if (fwItem.Format_type != null && fwItem.Format_type.ToLower().Equals("any") && useExFat)
                    {
                        
                        format.onStartFormat += () =>
                        {
                            // index is captured from this call to checking; BeginInvoke runs
                            // doFormat on a pool thread so the modal progress dialog stays
                            // responsive.
                            new FormatWork(doFormat).BeginInvoke(4, index, null, null);
                        };
                    } else
                    {
                        
                        format.onStartFormat += () =>
                        {
                            new FormatWork(doFormat).BeginInvoke(1, index, null, null);
                        };
                    }

                    format.ShowDialog();
                }
            };

            dialogOkCancel.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_FORMAT"])
                .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_FORMAT"])
                .setButton1(LocalStringResource.GetInstance()["STR_BTN_CM_YES"])
                .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_NO"]);
            // For the multipart entry, the label is put in front of the volume, so the user sees
            // which drive will be erased.
            if (label.Equals(LocalStringResource.GetInstance()["STR_VAL_SM_MULTIPART"]))
            {
                dialogOkCancel.setBlueText(LocalStringResource.GetInstance()["STR_TEXT_PU_FORMATVARIABLE"].Replace("[Drive Letter]", label + " " + volume));
            } else
            {
                dialogOkCancel.setBlueText(LocalStringResource.GetInstance()["STR_TEXT_PU_FORMATVARIABLE"].Replace("[Drive Letter]", volume));
            }
             
            // Modal; when the user confirms, the handler above opens the progress dialog from
            // inside this call.
            dialogOkCancel.ShowDialog();
            
        }

        /// <summary>
        /// Runs on a worker thread, so all dialog work is marshalled through the Dispatcher. Only a
        /// return value of 0 is handled here, by closing the progress dialog and showing
        /// ERR_FORMAT_FAILED; any other return value does nothing in this method.
        /// </summary>
        private void doFormat(int type, int index)
        {
            
            if (rufusHelper.Format(index, type) == 0)
            {
                this.Dispatcher.Invoke(() =>
                {
                    format?.Close();
                    DialogOkCancel dialog = new DialogOkCancel();
                    dialog.Owner = Window.GetWindow(this);
                    dialog.onRequestDimming += requestDimming;
                    dialog.onButtonClick += (bool confirm) =>
                    {
                    };
                    dialog.setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_FORMATERROR"])
                        .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_FORMATERROR"])
                        .setBlueText(LocalStringResource.GetInstance()["STR_TEXT_PU_ERRORCODE"].Replace("[Error code]", Error.ERR_FORMAT_FAILED.ToString()))
                        .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_OK"])
                        .ShowDialog();
                });
            }

        }

    }
}
