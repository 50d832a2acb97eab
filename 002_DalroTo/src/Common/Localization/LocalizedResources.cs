//
// LocalizedResources.cs: Implementation of the LocalizedResources class.
//
using System;
using System.Reflection;
using System.Resources;

using DalroTo.Common.Logging;

namespace DalroTo.Common.Localization {
    /// <summary>
    /// Gives the localized strings of the product's resources, in the current UI culture.
    /// </summary>
    public static class LocalizedResources {
        private static ResourceManager m_ResourceManager;

        /// <summary>
        /// Loads the resources of the given base name from the calling assembly.
        /// </summary>
        /// <returns>True when the resources were found.</returns>
        public static bool Initialize(string baseName) {
            try {
                ResourceManager resourceManager = new ResourceManager(baseName, Assembly.GetCallingAssembly());
                // Reading the set checks that the resources exist for the neutral culture at least.
                resourceManager.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, true, true);
                m_ResourceManager = resourceManager;
                return true;
            } catch (MissingManifestResourceException exp) {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "LocalizedResources.cpp", 30, "Resources '{0}' not found: {1}", baseName, exp.Message);
                return false;
            }
        }

        /// <summary>
        /// The localized string, or the name itself when there is none.
        /// </summary>
        public static string GetString(string name) {
            string value = m_ResourceManager == null ? null : m_ResourceManager.GetString(name);
            return value ?? name;
        }
    }
}
