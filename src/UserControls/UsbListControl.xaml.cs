/*
 * Shows a horizontally scrolling list of drive items built from name strings, tracking the
 * selection by each item's Index rather than by position. selectedItem survives clear, so an item
 * re-added with the same Index comes back selected. checkingStart falls back to the first item
 * when nothing is selected. redraw shows the noUsb placeholder when the list is empty and sets the
 * scroll buttons from the scroll offset; it runs after each add, clear and scroll.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace RentaZo.UserControls
{
    public partial class UsbListControl : UserControl
    {
        ObservableCollection<VolumeItemView> mVolumeItems = new ObservableCollection<VolumeItemView>();

        public UsbListControl()
        {
            InitializeComponent();
            AppsList.ItemsSource = mVolumeItems;
            redraw();
            // Every change to the collection, including the reset raised by clear, is passed on to
            // OnItemChanged.
            mVolumeItems.CollectionChanged += onVolumeItemChanged;
            AppsScrollView.ScrollChanged += AppsScrollView_ScrollChanged;
        }

        private void AppsScrollView_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            redraw();
        }

        private void onVolumeItemChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnItemChanged?.Invoke(sender, e);
        }

        #region 이벤트
        public event EventHandler OnItemChanged;
        #endregion 이벤트


        #region 선언

        /// <summary>
        /// Index of the selected drive item, -1 when none; kept across clear so addItem can
        /// reselect it.
        /// </summary>
        private int selectedItem = -1;

        [Category("Size"), Description("갯수")]
        public int Size { get { return mVolumeItems.Count; } }
        #endregion 대입 연산

        #region 내부 함수
        /// <summary>
        /// Records the Index of a selected item before emptying the list; if no item is selected,
        /// the previously remembered index stays.
        /// </summary>
        public void clear()
        {
            foreach (VolumeItemView it in mVolumeItems)
            {
                if (it.Selected)
                    selectedItem = it.Index;
            }
            mVolumeItems.Clear();
            redraw();
        }

        public void addItem(string name, string label, int idx)
        {
            //리턴 형식 E:\(볼륨 라벨)일련번호
            int split = name.IndexOfAny(new char[] { '(' });
            // Splits at the first '(': for a name like "E:\(LABEL)1", Label gets "E:\" and Volume
            // gets "(LABEL)1". A name with no '(' makes IndexOfAny return -1 and Insert throw.
            name = name.Insert(split, "\r");
            string resultLabel = name.Split(new char[] { '\r' })[0];
            string volumes = name.Split(new char[] { '\r' })[1];

            VolumeItemView newItem = new VolumeItemView()
            {
                Label = resultLabel,
                Volume = volumes,
                Index = idx
            };

            newItem.AppClicked += Item_AppClicked;
            newItem.changeItemView();

            mVolumeItems.Add(newItem);

            // A remembered index is restored only when it is a drive index (-1 is none) and equals
            // the added item's Index.
            if (selectedItem >= 0 && selectedItem == newItem.Index)
            {
                newItem.setSelected(true);
            }

            this.redraw();
        }

        /// <summary>
        /// Clears the selection on every other item and remembers the sender's Index; the sender's
        /// own selected state is left as it is.
        /// </summary>
        private void Item_AppClicked(VolumeItemView sender, RoutedEventArgs e)
        {
            foreach (VolumeItemView it in mVolumeItems)
            {
                if (it.Index != sender.Index)
                    it.setSelected(false);
            }
            selectedItem = sender.Index;
        }

        /// <summary>
        /// Returns the first item whose Index equals selectedItem, or null when none matches.
        /// </summary>
        public VolumeItemView getSelected()
        {
            foreach (VolumeItemView it in mVolumeItems)
            {
                if (it.Index == selectedItem)
                    return it;
            }
            return null;
        }

        private void redraw()
        {
            if (mVolumeItems.Count == 0)
            {
                this.noUsb.Visibility = Visibility.Visible;
            }
            else
            {
                this.noUsb.Visibility = Visibility.Collapsed;
            }

            // PreBtn appears once the view is scrolled right of the start, and NextBtn while
            // ScrollableWidth is not yet reached.
            PreBtn.Visibility = AppsScrollView.HorizontalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
            NextBtn.Visibility = AppsScrollView.HorizontalOffset < AppsScrollView.ScrollableWidth ? Visibility.Visible : Visibility.Collapsed;

        }

        /// <summary>
        /// Leaves an existing selection alone; otherwise selects the first item, or sets -1 when
        /// the list is empty.
        /// </summary>
        public void checkingStart()
        {
            foreach (VolumeItemView it in mVolumeItems)
            {
                if (it.Selected)
                    return;
            }
            if (mVolumeItems.Count > 0)
            {
                this.selectedItem = mVolumeItems[0].Index;
                mVolumeItems[0].setSelected(true);
            }
            else
            {
                this.selectedItem = -1;
            }
        }

        private void NextBtn_Click(object sender, RoutedEventArgs e)
        {
            // Moves the view by a fixed 180 units; the resulting ScrollChanged event updates the
            // buttons through redraw.
            AppsScrollView.ScrollToHorizontalOffset(AppsScrollView.HorizontalOffset + 180);
        }

        private void PreBtn_Click(object sender, RoutedEventArgs e)
        {
            AppsScrollView.ScrollToHorizontalOffset(AppsScrollView.HorizontalOffset - 180);
        }
        #endregion 내부 함수
    }
}
