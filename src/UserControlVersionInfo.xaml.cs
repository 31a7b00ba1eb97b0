/*
 * A panel that says whether this installation is licensed and asks a version-check service whether
 * this version is current. UpdateInfo rewrites the text and starts an asynchronous download. When
 * the download completes, the server's message is appended, and the panel is hidden if the version
 * is current and the installation is licensed. Closing the licence dialog reruns UpdateInfo, so
 * the text reflects any licence change.
 */
namespace AdHocQ
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class UserControlVersionInfo : UserControl
    {
        public UserControlVersionInfo()
        {
            this.InitializeComponent();

            this.UpdateInfo();
        }

        private WindowAdHocQ TheWindow
        {
            get
            {
                return (WindowAdHocQ)Window.GetWindow(this);
            }
        }

        private void UpdateInfo()
        {
            this.TextBlockVersionInfo.Text = "You are using AdHocQ (version 4.0.6) freeware - free for evaluation and non-commercial use.";

            if (LicenceState.IsLicensed())
            {
                this.TextBlockVersionInfo.Text += "\nThis installation is licensed.";
            }
            else
            {
                this.TextBlockVersionInfo.Text += "\nThis installation is UNLICENSED.";
            }

            // A new WebClient is created on every call, so each return from the licence dialog
            // starts another check.
            System.Net.WebClient client = new System.Net.WebClient();
            client.DownloadStringCompleted += this.DownloadCompleted;
            client.DownloadStringAsync(UserControlVersionInfoHelper.VersionCheckUri(Constants.Version));
        }

        private void DownloadCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            // A failed download is ignored, and the text keeps what UpdateInfo wrote.
            if (e.Error == null)
            {
                ParseVersionMessageResults versionResults = UserControlVersionInfoHelper.ParseVersionMessage(e.Result);

                if (!string.IsNullOrEmpty(versionResults.Message))
                {
                    this.TextBlockVersionInfo.Text += " " + versionResults.Message;
                }

                // The panel hides itself only when the server marks this version current with "Y"
                // and the installation is licensed.
                if (versionResults.Current == "Y" && LicenceState.IsLicensed())
                {
                    // current version and licensed
                    TheWindow.HideVersionInfo();
                }
            }
        }

        private void ButtonHide_Click(object sender, RoutedEventArgs e)
        {
            this.TheWindow.HideVersionInfo();
        }

        private void Link_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("http://adhocq.example"));
        }

        private void ButtonLicence_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the dialog closes, so UpdateInfo then reads the licence
            // state as the dialog left it.
            WindowLicenceDetails windowLicenceDetails = new WindowLicenceDetails();
            windowLicenceDetails.Owner = this.TheWindow;
            windowLicenceDetails.ShowDialog();

            this.UpdateInfo();
        }
    }
}
