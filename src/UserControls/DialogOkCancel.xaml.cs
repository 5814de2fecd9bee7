/*
 * A two-button prompt whose title, message, optional blue text and button labels are set by
 * chained calls that each return the window. Here the first button confirms (true) and the second
 * declines (false), the reverse of DialogCancelOk. Each click closes the window and then raises
 * onButtonClick; onRequestDimming carries true while rendering and false on closing so an owner
 * can shade itself behind the prompt.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RentaZo.Models;

namespace RentaZo.UserControls
{
    /// <summary>
    /// Interaction logic for DialogOkCancel.xaml
    /// </summary>
    public partial class DialogOkCancel : Window
    {
        public delegate void ButtonClick(bool confirm);
        public event ButtonClick onButtonClick;

        public delegate void RequestDimming(bool confirm);
        public event RequestDimming onRequestDimming;

        public DialogOkCancel()
        {
            this.InitializeComponent();
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            // Because Close raises Closing synchronously, listeners get onRequestDimming(false)
            // before this onButtonClick(false).
            Close();
            if (onButtonClick != null)
            {
                onButtonClick(false);
            }
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            Close();
            if (onButtonClick != null)
            {
                onButtonClick(true);
            }
        }

        public DialogOkCancel setTitle(String word)
        {
            title.Text = word;
            return this;
        }
        public DialogOkCancel setText(String word)
        {
            text.Text = word;
            return this;
        }
        public DialogOkCancel setBlueText(String word)
        {
            blueText.Text = word;
            blueText.Visibility = System.Windows.Visibility.Visible;
            return this;
        }
        /// <summary>
        /// The label text lives in btn1Text while button1 is the element made Visible; a dialog
        /// given just one label shows one button.
        /// </summary>
        public DialogOkCancel setButton1(String word)
        {
            btn1Text.Text = word;
            button1.Visibility = System.Windows.Visibility.Visible;
            return this;
        }
        public DialogOkCancel setButton2(String word)
        {
            btn2Text.Text = word;
            button2.Visibility = System.Windows.Visibility.Visible;
            return this;
        }

        /// <summary>
        /// Render passes can repeat, so the dim request may arrive more than once per showing.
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
