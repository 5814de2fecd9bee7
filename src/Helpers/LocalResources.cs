using System.Globalization;
using RentaZo.Properties;

namespace RentaZo.Helpers
{
    public static class LocalResources
    {
        /// <summary>
        /// Switches the code's texts (LocalStringResource), then the texts XAML binds through the
        /// "Resources" provider (CultureHelper).
        /// </summary>
        public static void ChangeCulture(string locale)
        {
            LocalStringResource.GetInstance().ChangeCulture(locale);
            CultureHelper.ChangeCulture(new CultureInfo(locale));
        }
    }
}
