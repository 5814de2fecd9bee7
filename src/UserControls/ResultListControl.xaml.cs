/*
 * Pages through a list of image URIs one at a time, showing the current one in SelImage with
 * previous and next buttons. setItems copies the list and restarts at index 0, and the button
 * handlers move idx by one within bounds. Every path, including each render pass, ends in redraw.
 * redraw rebuilds the image and button visibility and tells OnFinishPage listeners whether the
 * last image is showing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;


#pragma warning disable CS1591 // 공개된 형식 또는 멤버에 대한 XML 주석이 없습니다.
namespace RentaZo.UserControls
{
    /// <summary>
    /// ResultListControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ResultListControl : UserControl
    {
        /// <summary>
        /// Raised from every redraw with true when the shown index is the last one.
        /// </summary>
        public delegate void LastPage(bool isLast);
        public event LastPage OnFinishPage;
        private List<string> mResultUris = new List<string>();
        private int idx = 0;

        public ResultListControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Redraws the current index on each render pass, so OnFinishPage is also raised whenever
        /// the control renders.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            redraw(idx);
        }

        public void setItems(List<string> uris)
        {
            mResultUris.Clear();
            idx = 0;
            for (int i = 0; i < uris.Count; i++)
            {
                mResultUris.Add(uris[i]);
            }
            this.redraw(idx);
        }

        /// <summary>
        /// With three URIs and select 2, PreBtn shows, NextBtn collapses and listeners get true.
        /// With an empty list the image is cleared, both buttons collapse and listeners get false,
        /// because select 0 never equals Count-1 = -1.
        /// </summary>
        private void redraw(int select)
        {
            if (mResultUris.Count > 0 && select > 0)
            {
                this.PreBtn.Visibility = Visibility.Visible;
            } else
            {
                this.PreBtn.Visibility = Visibility.Collapsed;
            }
            if (mResultUris.Count == 0)
            {
                this.SelImage.Source = null;
            } else
            {
                BitmapImage logo = new BitmapImage();
                logo.BeginInit();
                logo.UriSource = new Uri(mResultUris[select], UriKind.RelativeOrAbsolute);
                logo.EndInit();
                this.SelImage.Source = logo;
            }
            if (mResultUris.Count > 0 && mResultUris.Count-1 > select)
            {
                this.NextBtn.Visibility = Visibility.Visible;
            } else
            {
                this.NextBtn.Visibility = Visibility.Collapsed;
            }

            OnFinishPage?.Invoke(select == mResultUris.Count-1);
        }

        private void PreBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.idx > 0)
            {
                this.idx--;
                this.redraw(idx);
            }
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.idx < (mResultUris.Count-1))
            {
                this.idx++;
                this.redraw(idx);
            }
        }
    }
}
#pragma warning restore CS1591 // 공개된 형식 또는 멤버에 대한 XML 주석이 없습니다.
