/*
 * A buttonless window that uses its render pass as a start signal: it raises onStartFormat, then
 * onRequestDimming(true), and raises onRequestDimming(false) when closing. Nothing in this class
 * closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RentaZo.Models;

namespace RentaZo.UserControls
{
    /// <summary>
    /// Interaction logic for FormatDialog.xaml
    /// </summary>
    public partial class FormatDialog : Window
    {
        public delegate void RequestDimming(bool confirm);
        public event RequestDimming onRequestDimming;

        public delegate void startFormat();
        public event startFormat onStartFormat;

        public FormatDialog()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// OnRender can run more than once, so onStartFormat may fire again on a later render pass,
        /// each time before the dim request.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (onStartFormat != null)
            {
                onStartFormat();
            }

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
