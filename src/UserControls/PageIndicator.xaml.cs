/*
 * Marks progress through a row of numbered steps: when the template is applied, every step up to
 * CurrentPage gets a new image and its label and connector are recoloured, with the current step
 * showing its own selected image and earlier steps a check mark.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System;

namespace RentaZo.UserControls
{
    /// <summary>
    /// PageIndicator.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PageIndicator : UserControl, IComponentConnector
    {
        /// <summary>
        /// Zero-based index of the current step; only OnApplyTemplate reads it, so it has to be set
        /// before the template is applied to take effect.
        /// </summary>
        [Category("CurrentPage")]
        [Description("")]
        public int CurrentPage { get; set; }
        public PageIndicator()
        {
            InitializeComponent();
        } // end constructor PageIndicator

        public override void OnApplyTemplate()
        {
            BrushConverter brushConverter = new BrushConverter();
            // The bound is inclusive and a negative value skips the loop; for CurrentPage 2, img_0
            // and img_1 get the check image and img_2 gets step_3_sel.png, since the image files
            // are numbered from one. Elements not found by name are skipped.
            for (int i = 0; i <= CurrentPage; i++)
            {
                
                object image = FindName("img_" + i);
                if (image != null)
                {
                    BitmapImage logo = new BitmapImage();
                    logo.BeginInit();
                    if (i == CurrentPage) {
                        logo.UriSource = new Uri("/Resources/step_" + (CurrentPage + 1) + "_sel.png", UriKind.Relative);
                    }
                    else
                    {
                        logo.UriSource = new Uri("/Resources/step_check.png", UriKind.Relative);
                    }
                    logo.EndInit();
                    ((Image)image).Source = logo;
                }
                object text = FindName("text_" + i);
                if (text != null)
                {
                    ((TextBlock)text).Foreground = (Brush)(brushConverter.ConvertFrom("#ff4200ea"));
                }
                object line = FindName("line_" + i);
                if (line != null)
                {
                    ((TextBlock)line).Background = (Brush)(brushConverter.ConvertFrom("#ff4200ea"));
                }
            }
        } // end method OnApplyTemplate

    } // end PageIndicator class

} // end RentaZo.UserControls namespace
