namespace RentaZo.Pages
{
    /// <summary>
    /// The pages a page can ask MainWindow to show next.
    /// </summary>
    public enum PAGE_ID
    {
        SELECT_DEVICE,
        SELECT_FIRMWARE,
        SELECT_MEDIA,
        DOWNLOAD,
        COMPLETE
    }
}
