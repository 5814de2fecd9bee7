/*
 * Lets the user pick the UI language, then lets them reach the device-selection page only after an
 * app version check. The constructor fills the combo box with Korean and English, applies the
 * installed UI culture, and preselects Korean for ko-KR, otherwise English. A selection change
 * stores the chosen Language in app storage and switches the resource culture. Pressing next
 * fetches the app item: a newer version offers an update link, a current one moves on, and an
 * invalid result shows a retry dialog.
 */
using RentaZo.Helpers;
using RentaZo.Models;
using RentaZo.UserControls;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace RentaZo.Pages
{
    public partial class SelectLanguagePage : Page, IPage
    {
        /// <summary>
        /// Invoked without a null check, so the host must subscribe before a version check can lead
        /// to a page change.
        /// </summary>
        public event MainWindow.ChangePage OnChangePage;
        /// <summary>
        /// Local build version code, compared against the fetched app item's version.
        /// </summary>
        int currentVersion;

        public SelectLanguagePage()
        {
            InitializeComponent();

            currentVersion = BuildConfig.getVersionCode();
            versionString.Text = BuildConfig.getVersionString();

            langComboBox.Items.Add(new Language()
            {
                Display = "한국어",
                Locale = "ko-KR"
            });
            langComboBox.Items.Add(new Language()
            {
                Display = "English",
                Locale = "en-US"
            });

            CultureInfo ci = CultureInfo.InstalledUICulture;
            LocalResources.ChangeCulture(ci.Name);

            // Only an exact ko-KR match picks index 0; any other culture, such as ko or en-GB,
            // falls back to English at index 1, matching the order of the Add calls above.
            if (string.Equals(ci.Name, "ko-KR"))
            {
                langComboBox.SelectedIndex = 0;
            }
            else
            {
                langComboBox.SelectedIndex = 1;
            }
        }

        private void nextClick(object sender, RoutedEventArgs e)
        {
            checkAppVersion();
        }

        public void requestDimming(bool isDimming)
        {
            // Dispatcher.Invoke lets dialog callbacks toggle the overlay on the UI thread.
            Dispatcher.Invoke(() =>
            {
                dimming.Visibility = isDimming ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        private async void checkAppVersion()
        {
            var appItem = await Config.GetAppItem();
            Log.d("checkAppVersion", appItem?.ToString());

            if (AppItem.isValid(appItem))
            {
                // Strictly greater only: a server version of 12 against a local 12 goes straight
                // to device selection.
                if (appItem.Version > currentVersion)
                {
                    DialogCancelOk dialogCancelOk = new DialogCancelOk
                    {
                        Owner = Window.GetWindow(this)
                    };
                    dialogCancelOk.onRequestDimming += requestDimming;
                    // The button value is ignored; the page opens the URL and advances only when
                    // getUrl returns a non-empty URL for the stored locale, otherwise nothing more
                    // happens.
                    dialogCancelOk.onButtonClick += click =>
                    {
                        // Reads the language saved by the selection handler, so the link follows
                        // the last combo choice.
                        var locale = App.getStorage().language.Locale;
                        string url = appItem.getUrl(locale);
                        if (!String.IsNullOrEmpty(url))
                        {
                            Process.Start(new ProcessStartInfo(url)
                            {
                                CreateNoWindow = true
                            });
                            OnChangePage(PAGE_ID.SELECT_DEVICE);
                        }
                    };
                    dialogCancelOk
                        .setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_UPDATE"])
                        .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_UPDATE"])
                        .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_OK"])
                        .ShowDialog();
                }
                else
                {
                    OnChangePage(PAGE_ID.SELECT_DEVICE);
                }
            }
            else
            {
                DialogCancelOk dialogCancelOk = new DialogCancelOk
                {
                    Owner = Window.GetWindow(this)
                };
                dialogCancelOk.onRequestDimming += requestDimming;
                // Only the retry button (true) starts a new check by calling this method again;
                // cancel leaves the user on this page.
                dialogCancelOk.onButtonClick += confirm =>
                {
                    if (confirm)
                    {
                        checkAppVersion();
                    }
                };
                // The error code is shown by replacing the "[Error Code]" placeholder in the
                // localized template.
                dialogCancelOk
                    .setTitle(LocalStringResource.GetInstance()["STR_TITLE_PU_NETERROR"])
                    .setBlueText(LocalStringResource.GetInstance()["ERROR_CODE"].Replace("[Error Code]", Error.ERR_INVALID_APP_ITEM.ToString()))
                    .setText(LocalStringResource.GetInstance()["STR_TEXT_PU_NETERROR"])
                    .setButton1(LocalStringResource.GetInstance()["STR_BTN_CM_CANCEL"])
                    .setButton2(LocalStringResource.GetInstance()["STR_BTN_CM_RETRY"])
                    .ShowDialog();
            }
        }

        private void langComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The items are the Language objects added in the constructor, which this cast relies
            // on.
            Language language = (Language)(sender as ComboBox).SelectedItem;
            var locale = language.Locale;
            App.getStorage().language = language;
            LocalResources.ChangeCulture(locale);
        }
    }
}
