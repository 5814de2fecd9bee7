namespace RentaZo.Helpers
{
    /// <summary>
    /// Error codes shown to the user in the error dialogs.
    /// </summary>
    public static class Error
    {
        public const int ERR_UNHANDLED = 100;
        public const int ERR_INVALID_APP_ITEM = 101;
        public const int ERR_INVALID_DEVICE_FW_ITEM = 102;

        public const int ERR_FORMAT_FAILED = 200;
        /// <summary>
        /// The formatting engine's error id is added to this.
        /// </summary>
        public const int ERR_FORMAT_ERROR_BASE = 1000;

        public const int ERR_DOWNLOAD_FAILED = 300;
        public const int ERR_DOWNLOAD_INVALID_MD5 = 301;
        public const int ERR_DOWNLOAD_INVALID_SIZE = 302;

        public const int ERR_USB_DETACHED = 400;
        public const int ERR_EXTRACT_FAILED = 401;
        public const int ERR_COPY_FAILED = 402;
    }
}
