/*
 * Lists en-US and ja-JP as selectable cultures and switches the culture of Properties.Resources
 * while the program runs. The ObjectDataProvider stored as the application resource
 * "ResourcesInstance" is looked up on first use and cached, and refreshing it after a culture
 * change makes bindings through it read the strings again.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace telvito
{
    public class CultureResources
    {
        private static readonly List<CultureInfo> cultures;

        static CultureResources()
        {
            cultures = new List<CultureInfo>();
            cultures.Add(CultureInfo.GetCultureInfo("en-US"));
            cultures.Add(CultureInfo.GetCultureInfo("ja-JP"));
        }

        public static IList<CultureInfo> Cultures
        {
            get { return cultures; }
        }

        public Properties.Resources GetResourceInstance()
        {
            return new Properties.Resources();
        }

        private static ObjectDataProvider provider;
        public static ObjectDataProvider ResourceProvider
        {
            get
            {
                // Stays null when no Application exists, and the lookup is tried again on the next
                // read until it succeeds.
                if (provider == null && System.Windows.Application.Current != null)
                    provider =
                        (ObjectDataProvider)System.Windows.Application.Current.FindResource("ResourcesInstance");
                return provider;
            }
        }

        public static void ChangeCulture(CultureInfo culture)
        {
            Properties.Resources.Culture = culture;
            // Needs a running Application; otherwise ResourceProvider is null and this call
            // throws.
            ResourceProvider.Refresh();
        }
    }
}
