/*
 * What MainWindow needs of a page: a navigation request event and dimming.
 */
namespace RentaZo.Pages
{
    public interface IPage
    {
        event MainWindow.ChangePage OnChangePage;

        void requestDimming(bool isDimming);
    }
}
