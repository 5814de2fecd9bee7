/*
 * A prompt window set up by chained calls that each return the window, e.g. new
 * DialogCancelOk().setTitle("T").setText("Q").setButton1("Cancel").setButton2("OK"). The first
 * button reports false and the second true through onButtonClick, each raised after the window has
 * been closed. onRequestDimming lets an owner shade itself: it carries true while the window
 * renders and false when it closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RentaZo.Models;

namespace RentaZo.UserControls
{
    /// <summary>
    /// Interaction logic for DialogCancelOk.xaml
    /// </summary>
    public partial class DialogCancelOk : Window
    {
        public delegate void ButtonClick(bool confirm);
        public event ButtonClick onButtonClick;

        public delegate void RequestDimming(bool confirm);
        public event RequestDimming onRequestDimming;

        public DialogCancelOk()
        {
            this.InitializeComponent();
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Closing synchronously, so listeners get onRequestDimming(false) before
            // this onButtonClick(true).
            Close();
            if (onButtonClick != null)
            {
                onButtonClick(true);
            }
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            Close();
            if (onButtonClick != null)
            {
                onButtonClick(false);
            }
        }

        public DialogCancelOk setTitle(String word)
        {
            title.Text = word;
            return this;
        }
        public DialogCancelOk setText(String word)
        {
            text.Text = word;
            return this;
        }
        /// <summary>
        /// Setting the optional blue line also makes it Visible; if never called, it keeps the
        /// visibility given in the markup.
        /// </summary>
        public DialogCancelOk setBlueText(String word)
        {
            blueText.Text = word;
            blueText.Visibility = System.Windows.Visibility.Visible;
            return this;
        }
        /// <summary>
        /// Setting a label also shows its button, so a dialog given only one label shows only that
        /// button.
        /// </summary>
        public DialogCancelOk setButton1(String word)
        {
            btn1Text.Text = word;
            button1.Visibility = System.Windows.Visibility.Visible;
            return this;
        }
        public DialogCancelOk setButton2(String word)
        {
            btn2Text.Text = word;
            button2.Visibility = System.Windows.Visibility.Visible;
            return this;
        }

        /// <summary>
        /// OnRender can run on every render pass, so listeners may receive true several times for
        /// one showing.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (onRequestDimming != null)
            {
                onRequestDimming(true);
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (onRequestDimming != null)
            {
                onRequestDimming(false);
            }
        }
    }
}
