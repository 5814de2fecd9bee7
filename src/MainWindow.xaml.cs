using System.Windows;
using System.Windows.Navigation;
using RentaZo.Pages;

namespace RentaZo
{
    /// <summary>
    /// Shows one page at a time, starting with the language choice, and swaps in a new page
    /// whenever the current one raises OnChangePage.
    /// </summary>
    public partial class MainWindow : Window
    {
        public delegate void ChangePage(PAGE_ID id);

        public MainWindow()
        {
            InitializeComponent();
            show(new SelectLanguagePage());
        }

        private void show(IPage page)
        {
            page.OnChangePage += onChangePage;
            frame.Navigate(page);
        }

        /// <summary>
        /// A new page is created each time, since pages read Storage in their constructors.
        /// </summary>
        private void onChangePage(PAGE_ID id)
        {
            switch (id)
            {
                case PAGE_ID.SELECT_DEVICE:
                    show(new SelectDevicePage());
                    break;
                case PAGE_ID.SELECT_FIRMWARE:
                    show(new SelectFirmwarePage());
                    break;
                case PAGE_ID.SELECT_MEDIA:
                    show(new SelectMediaPage());
                    break;
                case PAGE_ID.DOWNLOAD:
                    show(new DownloadPage());
                    break;
                case PAGE_ID.COMPLETE:
                    show(new CompletePage());
                    break;
            }
        }

        private void frame_Navigated(object sender, NavigationEventArgs e)
        {
            // No way back through the journal: pages move only through OnChangePage.
            frame.RemoveBackEntry();
        }
    }
}
