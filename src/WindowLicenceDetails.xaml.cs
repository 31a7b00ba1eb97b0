/*
 * Edits the stored licence details. The constructor loads them from application settings into the
 * form, every field change reruns CheckLicenceDetails, and OK writes all four values back and
 * saves the settings. CheckLicenceDetails enables OK only after the quantity parses, all text
 * fields are filled, the renewal date is not in the past and the key passes the library's CheckKey
 * test.
 */
using System;
using System.Windows;
using System.Diagnostics;
using LicenceLib;

namespace AdHocQ
{
	public partial class WindowLicenceDetails : Window
	{
		public WindowLicenceDetails()
		{
			// Setup

			InitializeComponent();

			// Set licence details

			TextBoxName.Text = Properties.Settings.Default.Licencee;
			TextBoxQuantity.Text = Properties.Settings.Default.LicenceQuantity;

			DateTime expiryDate = Properties.Settings.Default.LicenceRenewalDateUTC;

			// A zero-tick date counts as unset and is shown as one year from now instead.
			if (expiryDate.Equals(new DateTime(0)))
			{
				// just in case it got set wrong
				expiryDate = DateTime.UtcNow.AddYears(1);
			}

			CalendarRenewalDateUTC.SelectedDate = expiryDate;
			CalendarRenewalDateUTC.DisplayDate = expiryDate;
			TextBoxLicenceKey.Text = Properties.Settings.Default.LicenceKey;

			// Run once here so that the feedback and the OK button match the loaded values.
			CheckLicenceDetails();
		}

		// Events

		private void Window_Loaded(Object sender, RoutedEventArgs e)
		{
		}

		private void Link_Click(Object sender, RoutedEventArgs e)
		{
			// Opens the fixed web address with the system's default handler.
			ProcessStartInfo info = new ProcessStartInfo("http://adhocq.example");
			Process.Start(info);
		}

		private void TextBoxName_TextChanged(Object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			CheckLicenceDetails();
		}

		private void TextBoxQuantity_TextChanged(Object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			CheckLicenceDetails();
		}

		private void CalendarRenewalDateUTC_SelectedDatesChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			CheckLicenceDetails();
		}

		private void TextBoxLicenceKey_TextChanged(Object sender, System.Windows.Controls.TextChangedEventArgs e)
		{
			CheckLicenceDetails();
		}

		private void CheckLicenceDetails()
		{
			String licencee = TextBoxName.Text;

			String quantity = TextBoxQuantity.Text;
			// Only a non-empty quantity is parsed: "12a" fails here, while an empty quantity falls
			// through to the all-fields message.
			if (!String.IsNullOrEmpty(quantity))
			{
				Int32 quantityAsInt;
				if (!Int32.TryParse(quantity, out quantityAsInt))
				{
					TextBlockLicenceFeedback.Text = "The quantity must be a number";
					BorderLicenceFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Bad"];
					ButtonOkay.IsEnabled = false;
					return;
				}
			}

			DateTime renewalDate = new DateTime(0);
			// No selected date leaves zero ticks, which the past-date test below rejects.
			if (CalendarRenewalDateUTC.SelectedDate != null)
			{
				renewalDate = CalendarRenewalDateUTC.SelectedDate.Value;
			}
			
			String licenceKey = TextBoxLicenceKey.Text;

			// An empty field gets the neutral Unknown style rather than Bad, since it is
			// incomplete rather than wrong.
			if (String.IsNullOrEmpty(licencee) || String.IsNullOrEmpty(quantity) || String.IsNullOrEmpty(licenceKey))
			{
				TextBlockLicenceFeedback.Text = "Please enter data into all fields";
				BorderLicenceFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Unknown"];
				ButtonOkay.IsEnabled = false;
			}
			else if (renewalDate.Ticks < DateTime.UtcNow.Ticks)
			{
				// Calendar dates carry no time of day, so today's date is also below the current
				// ticks and counts as past.
				TextBlockLicenceFeedback.Text = "Renewal date is in the past";
				BorderLicenceFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Bad"];
				ButtonOkay.IsEnabled = false;
			}
			else if (!LicenceGenerator.CheckKey(1, "AdHocQ", licencee, quantity, renewalDate, licenceKey))
			{
				// CheckKey receives the quantity as the entered text, not the parsed number.
				TextBlockLicenceFeedback.Text = "The licence key is incorrect";
				BorderLicenceFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Bad"];
				ButtonOkay.IsEnabled = false;
			}
			else
			{
				TextBlockLicenceFeedback.Text = "Licence okay";
				BorderLicenceFeedback.Style = (Style)Application.Current.Resources["Border_Feedback_Good"];
				ButtonOkay.IsEnabled = true;
			}
		}

		private void ButtonOkay_Click(Object sender, RoutedEventArgs e)
		{
			Properties.Settings.Default.Licencee = TextBoxName.Text;
			Properties.Settings.Default.LicenceQuantity = TextBoxQuantity.Text;

			// Uses the same no-selection fallback as CheckLicenceDetails; OK is only enabled after
			// a date has passed the past-date test.
			DateTime renewalDate = new DateTime(0);

			if (CalendarRenewalDateUTC.SelectedDate != null)
			{
				renewalDate = CalendarRenewalDateUTC.SelectedDate.Value;
			}

			Properties.Settings.Default.LicenceRenewalDateUTC = renewalDate;

			Properties.Settings.Default.LicenceKey = TextBoxLicenceKey.Text;

			// Save persists the values so the constructor reads them the next time this window
			// opens.
			Properties.Settings.Default.Save();

			DialogResult = true;
		}

		private void ButtonCancel_Click(Object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
