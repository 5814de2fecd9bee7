/*
 * Shows the closing tutorial screen after a finished write, filling the result control with image
 * names chosen by app version, language and update mode. The exit and home buttons appear only
 * once the control reports that its last image is showing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using RentaZo.Helpers;

namespace RentaZo.Pages
{
    /// <summary>
    /// CompletePage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CompletePage : Page, IPage
    {
        public event MainWindow.ChangePage OnChangePage;
        public CompletePage()
        {
            InitializeComponent();
            versionString.Text = BuildConfig.getVersionString();
            
            result.OnFinishPage += Result_OnFinishPage;

            updateImages();
        }
        
        /// <summary>
        /// Runs as async void from the constructor, so the images are set only after the app item
        /// loads.
        /// </summary>
        private async void updateImages()
        {
            var appItem = await Config.GetAppItem();
            // Below 10003, three fixed image names come from the string resources. Otherwise the
            // firmware item's per-culture lists are used.
            if (appItem.Version < 10003)
            {
                result.setItems(new List<string>() { LocalStringResource.GetInstance()["IMG_STICK_01"], 
                    LocalStringResource.GetInstance()["IMG_STICK_02"], 
                    LocalStringResource.GetInstance()["IMG_STICK_03"] });    
            }
            else
            {
                var storage = App.getStorage();
                var tutorialImages = storage.fwItem.Tutorial_images;
                // Falls back to the "default" entry when the current culture has no list.
                Dictionary<string, List<string>> tutorial = tutorialImages.ContainsKey(LocalStringResource.GetInstance().CurrentCulture)
                    ? tutorialImages[LocalStringResource.GetInstance().CurrentCulture]
                    : tutorialImages["default"];
            
                // An update uses the "normal" list, and a fresh write uses "factory_reset".
                var items = storage.update ? tutorial["normal"] : tutorial["factory_reset"];
            
                result.setItems(items);    
            }
        }

        /// <summary>
        /// isLast shows both buttons, and any other page collapses them again.
        /// </summary>
        private void Result_OnFinishPage(bool isLast)
        {
            goFinish.Visibility = isLast ? Visibility.Visible : Visibility.Collapsed;
            goToMain.Visibility = isLast ? Visibility.Visible : Visibility.Collapsed;
        }

        public void requestDimming(bool isDimming)
        {
            Dispatcher.Invoke(() =>
            {
                dimming.Visibility = isDimming ? Visibility.Visible : Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Closes the whole application rather than changing page.
        /// </summary>
        private void nextClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }
        private void backClick(object sender, RoutedEventArgs e)
        {
            OnChangePage(PAGE_ID.SELECT_DEVICE);
        }
    }
}
