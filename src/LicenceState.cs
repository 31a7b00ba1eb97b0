/*
 * Decides whether the application is licensed by reading the licensee name, licence quantity, key
 * and renewal date from the application settings. It passes them, with a fixed algorithm number
 * and product name, to LicenceLib's key check. A ConfigurationException while reading the settings
 * counts as unlicensed instead of propagating.
 */
using System;
using System.Configuration;

namespace AdHocQ
{
    public sealed class LicenceState
    {
        public const int Algorithm = 1;
        public const String Product = "AdHocQ";

        /// <summary>
        /// The private constructor stops instances being made, since only static members are
        /// offered.
        /// </summary>
        private LicenceState() { }


        public static bool IsLicensed()
        {
            try
            {
                string name = Properties.Settings.Default.Licencee;
                string quantity = Properties.Settings.Default.LicenceQuantity;
                string key = Properties.Settings.Default.LicenceKey;
                DateTime renewalDate = Properties.Settings.Default.LicenceRenewalDateUTC;
                return LicenceLib.LicenceGenerator.CheckKey(Algorithm,
                                                            Product,
                                                            name,
                                                            quantity,
                                                            renewalDate,
                                                            key);
            }
            catch (ConfigurationException)
            {
                return false;
            }
        }
    }
}
