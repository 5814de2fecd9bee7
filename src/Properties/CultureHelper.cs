/*
 * Switches the localized resource culture at run time: ChangeCulture sets localRes.Culture, then
 * refreshes the application's "Resources" data provider so bound text reads the new values.
 */
namespace RentaZo.Properties {
    using System.Windows;
    using System.Windows.Data;
    using System.Globalization;

    class CultureHelper {

        #region Vars

        static ObjectDataProvider m_provider;

        #endregion

        #region Methods

        public localRes GetResourceInstance() {
            return new localRes();
        }

        public static ObjectDataProvider ResourceProvider {
            get {
                // Looked up once and cached; FindResource throws if no "Resources" key exists.
                if (m_provider == null) {
                    m_provider = (ObjectDataProvider)Application.Current.FindResource("Resources");
                }
                return m_provider;
            }
        }

        public static void ChangeCulture(CultureInfo culture) {
            localRes.Culture = culture;
            ResourceProvider.Refresh();
        }

        #endregion

    }
}
