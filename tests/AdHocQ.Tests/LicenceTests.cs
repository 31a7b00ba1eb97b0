/*
 * Checks the licence state of the shipped settings, the refusals returned by
 * LicenceGenerator.CheckKey, and the parsing of the version message the banner shows.
 */
using System;
using LicenceLib;
using Xunit;

namespace AdHocQ.Tests
{
    /// <summary>
    /// The licence dialog and the version banner.
    /// </summary>
    public class LicenceTests
    {
        [Fact]
        public void ShippedSettingsAreUnlicensed()
        {
            Assert.False(LicenceState.IsLicensed());
        }

        [Theory]
        [InlineData("5", 1, "1-00-11-22-33-44-55-66-77-88-99-AA-BB-CC-DD-EE-FF-7")]
        [InlineData("five", 1, "1-00-11-22-33-44-55-66-77-88-99-AA-BB-CC-DD-EE-FF-7")]
        [InlineData("5", -1, "1-00-11-22-33-44-55-66-77-88-99-AA-BB-CC-DD-EE-FF-7")]
        public void KeyIsRefusedWhenWrongOrTheQuantityIsNoNumberOrTheRenewalHasPassed(string quantity, int yearsToRenewal, string key)
        {
            // Each case changes one input against the same fixed key: a numeric quantity, a
            // quantity that is not a number, and a renewal date one year in the past. CheckKey
            // returns false in all three cases.
            Assert.False(LicenceGenerator.CheckKey(LicenceState.Algorithm, LicenceState.Product, "Ann Example", quantity,
                                                   DateTime.UtcNow.AddYears(yearsToRenewal), key));
        }

        [Fact]
        public void VersionMessageGivesItsTextAndCurrentFlag()
        {
            ParseVersionMessageResults current = UserControlVersionInfoHelper.ParseVersionMessage("<message current=\"N\">Version 5 is out.</message>");
            ParseVersionMessageResults broken = UserControlVersionInfoHelper.ParseVersionMessage("Service unavailable");

            // ParseVersionMessage takes the message element's text and its current attribute. Text
            // that is not such XML gives two empty strings instead of an exception.
            Assert.Equal(new[] { "Version 5 is out.", "N" }, new[] { current.Message, current.Current });
            Assert.Equal(new[] { "", "" }, new[] { broken.Message, broken.Current });
        }
    }
}
