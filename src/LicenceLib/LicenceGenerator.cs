/*
 * Builds and checks licence keys from product, licencee, quantity, renewal date and licence id.
 * The public methods dispatch on an algorithm number and throw for anything but 1. Algorithm 1
 * hashes a tilde-joined string with MD5 and writes the hash as dash-separated hex pairs between
 * the algorithm number and the licence id. Checking rebuilds the key from the id after the key's
 * last dash and compares the two.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace LicenceLib
{
    /// <summary>
    /// The logic of how the key is created and verified.
    /// </summary>
    public sealed class LicenceGenerator
    {
        private LicenceGenerator()
        {
        }

        public static string CalcKey(int algorithm, string product, string licencee, int quantity, DateTime renewalDateUtc, int licenceId)
        {
            if( algorithm == 1 )
            {
                return LicenceGenerator.CalcKey1(product, licencee, quantity, renewalDateUtc, licenceId);
            }
            else
            {
                throw new InvalidOperationException("Unhandled algorithm " + algorithm);
            }
        }

        public static bool CheckKey(int algorithm, string product, string licencee, string quantityText, DateTime renewalDateUtc, string key)
        {
            if( algorithm == 1 )
            {
                return LicenceGenerator.CheckKey1(product, licencee, quantityText, renewalDateUtc, key);
            }
            else
            {
                throw new InvalidOperationException("Unhandled algorithm " + algorithm);
            }
        }

        public static string DisplayKey(int algorithm, string key)
        {
            if(algorithm == 1)
            {
                return LicenceGenerator.DisplayKey1(key);
            }
            else
            {
                throw new InvalidOperationException("Unhandled algorithm " + algorithm);
            }
        }

        /// <summary>
        /// Only the renewal year and day of year go into the hash, so any two times on the same UTC
        /// day give the same key.
        /// </summary>
        private static string CalcKey1(string product, string licencee, int quantity, DateTime renewalDateUTC, int licenceId)
        {
            // Make up the full key:
            // algorithm~product~licencee~quantity~renewalYear~renewalDayOfYear~licenceId
            string fullKey = 1 + "~" + product + "~" + licencee + "~" + quantity + "~" + renewalDateUTC.Year + "~" + renewalDateUTC.DayOfYear + "~" + licenceId;
            byte[] fullKeyBytes = Encoding.Default.GetBytes(fullKey);

            MD5CryptoServiceProvider crypto1 = new MD5CryptoServiceProvider();
            byte[] cryptoKeyBytes = crypto1.ComputeHash(fullKeyBytes);
            // BitConverter.ToString writes the 16 hash bytes as uppercase hex pairs joined by
            // dashes, 47 characters in all, so the final key reads 1-, then the pairs, then -,
            // then the licence id.
            string keySection = BitConverter.ToString(cryptoKeyBytes);

            // Final key:
            // algorithm-keySection-licenceId
            return 1 + "-" + keySection + "-" + licenceId;
        }

        private static bool CheckKey1(string product, string licencee, string quantityText, DateTime renewalDateUTC, string key)
        {
            // A renewal date already past rejects the key before any hashing, so an expired
            // licence never matches.
            if(renewalDateUTC.Ticks < DateTime.UtcNow.Ticks)
            {
                return false;
            }

            string[] sections = key.Split('-');
            if( sections.Count() == 0 )
            {
                return false;
            }

            // The licence id is read back from the key itself, the text after its last dash, and
            // then fed into the recomputed hash.
            string licenceIdText = sections.Last();

            int quantity;
            if(!Int32.TryParse(quantityText, out quantity))
            {
                return false;
            }

            int licenceId;
            if(!Int32.TryParse(licenceIdText, out licenceId))
            {
                return false;
            }

            string key2 = LicenceGenerator.CalcKey1(product, licencee, quantity, renewalDateUTC, licenceId);
            // The comparison is ordinal and case-sensitive, so a key typed with lowercase hex does
            // not match.
            return key == key2;
        }

        private static string DisplayKey1(string key)
        {
            string[] sections = key.Split('-');
            if( key.Length != 51 && sections.Count() != 18 )
            {
                return "X-XX-XX-XX-XX-XX-XX-XX-XX-XX-XX-XX-XX-XX-XX-XX-XX-X";
            }

            // This masks the first 44 characters, which are the 1- prefix and fourteen hash pairs
            // with their dashes. The last two hash pairs and the licence id stay visible, so a key
            // ending 3A-9C-7 displays as X-XX-...-XX-3A-9C-7.
            string displayKey = "X-XX-XX-XX-XX-XX-XX-XX-XX-XX-XX-XX-XX-XX-XX-" + key.Substring(44);
            return displayKey;
        }
    }
}
