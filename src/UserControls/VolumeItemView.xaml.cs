/*
 * Shows one disk volume as a clickable item: changeItemView builds the label text from Label and
 * Volume plus the total and free space summed over the matching drives, and setSelected switches
 * the icon and text style between selected and normal. Clicking the image selects the item and
 * then raises AppClicked, so handlers already see Selected as true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Input;
using RentaZo.Helpers;

namespace RentaZo.UserControls
{
    /// <summary>
    /// VolumeItemView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class VolumeItemView : UserControl, IComponentConnector
    {
        public string Label { get; set; }
        public string Volume { get; set; }
        public int Index { get; set; }
        public bool Selected { get; set; }
        /// <summary>
        /// Byte counts filled in by changeItemView; they stay zero until it runs.
        /// </summary>
        public long TotalSize { get; private set; }
        public long FreeSize { get; private set; }

        public delegate void OnAppClicked(VolumeItemView sender, RoutedEventArgs e);
        public event OnAppClicked AppClicked;

        public VolumeItemView()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Selection is applied before AppClicked is raised, so a handler can read this item's
        /// Selected and sizes.
        /// </summary>
        private void ProductImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            setSelected(true);
            AppClicked(this, e);
        }

        /// <summary>
        /// Resets the text to the unselected style and rewrites the label; Label and Volume must be
        /// set before this is called.
        /// </summary>
        public void changeItemView()
        {
            BrushConverter brushConverter = new BrushConverter();
            FontWeightConverter fontWeightConverter = new FontWeightConverter();
            label.FontWeight = (FontWeight)fontWeightConverter.ConvertFrom("Regular");
            label.Foreground = (Brush)(brushConverter.ConvertFrom("#ff686868"));

            // A label containing "Multiple" is replaced with a localized multi-part name, which
            // also overwrites the Label property itself.
            if (Label.Contains("Multiple"))
            {
                Label = LocalStringResource.GetInstance()["STR_VAL_SM_MULTIPART"];
            }

            string text = Label + "\n" + Volume;

            DriveInfo[] drives = DriveInfo.GetDrives();
            long totalMemory = 0;
            long freeMemory = 0;

            // Removing spaces, parentheses and colons leaves only drive letters, e.g. "(C: D:)"
            // becomes "CD"; each letter, upper-cased, is looked for in every drive name such as
            // "C:\", and the sizes of all matches are added together.
            foreach (char letter in Volume.Replace(" ", "").Replace("(", "").Replace(":", "").Replace(")", "").ToCharArray())
            {
                foreach (DriveInfo drive in drives)
                {
                    if (drive.Name.Contains(letter.ToString().ToUpper()))
                    {
                        totalMemory += drive.TotalSize;
                        freeMemory += drive.AvailableFreeSpace;
                    }
                }
            }
            // Bytes are divided by 1024 three times and shown with up to two decimals, e.g.
            // 536870912000 bytes gives "500GB"; the two bracketed placeholders in the localized
            // template receive the total and free figures.
            text += "\n" + LocalStringResource.GetInstance()["STR_TEXT_SM_STORAGE"].Replace("[전체 용량]", string.Format("{0:0.##}GB", Convert.ToDouble(totalMemory) / 1024 / 1024 / 1024)).Replace("[사용 가능 용량]", string.Format("{0:0.##}GB", Convert.ToDouble(freeMemory) / 1024 / 1024 / 1024));
            TotalSize = totalMemory;
            FreeSize = freeMemory;
            label.Text = text;
        }

        /// <summary>
        /// Changes only the icon, font weight, text colour and Selected; the label text stays as
        /// changeItemView wrote it.
        /// </summary>
        public void setSelected(bool isSelect)
        {
            BitmapImage logo = new BitmapImage();
            BrushConverter brushConverter = new BrushConverter();
            FontWeightConverter fontWeightConverter = new FontWeightConverter();
            logo.BeginInit();
            if (isSelect)
            {
                logo.UriSource = new Uri("/Resources/ico_disk_sel.png", UriKind.Relative);
                label.FontWeight = (FontWeight)fontWeightConverter.ConvertFrom("Bold");
                label.Foreground = (Brush)(brushConverter.ConvertFrom("#ff448aff"));
            }
            else
            {
                logo.UriSource = new Uri("/Resources/ico_disk_nor.png", UriKind.Relative);
                label.FontWeight = (FontWeight)fontWeightConverter.ConvertFrom("Regular");
                label.Foreground = (Brush)(brushConverter.ConvertFrom("#ff686868"));
            }
            
            logo.EndInit();
            icon.Source = logo;
            Selected = isSelect;
        }

       
        public override string ToString()
        {
            return "{label : " + Label + "\nVolume : " + Volume + "\nindex : " + Index + "}\n";
        }
    } // end VolumeItemView class

} // end RentaZo.UserControls namespace
