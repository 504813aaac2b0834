/*
 * Shares a text on Facebook through its feed dialog in the page's web browser. On arrival the text
 * comes from the content query parameter and the dialog opens with it. When the browser lands on
 * the redirect address with a post_id, the share is reported and the page goes back. Exceptions in
 * both steps are swallowed, so a missing content parameter opens nothing.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace easyHeartRate.Facebook
{
    public partial class FacebookAuthPage : PhoneApplicationPage
    {
        #region facebook
        // The app's id at Facebook: the real one goes here.
        private const string AppId = "000000000000000";
        private const string RedirectUri = "https://www.facebook.com/connect/login_success.html";
        #endregion

        public FacebookAuthPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            try
            {
                string content = NavigationContext.QueryString["content"];
                // Escaping keeps the text as one value: "72 bpm & calm" is sent as
                // 72%20bpm%20%26%20calm instead of ending the description at the &.
                webBrowser.Navigate(new Uri(string.Format("https://www.facebook.com/dialog/feed?app_id={0}&redirect_uri={1}&description={2}",
                    AppId, Uri.EscapeDataString(RedirectUri), Uri.EscapeDataString(content))));
                base.OnNavigatedTo(e);
            }
            catch
            { }
        }

        private void webBrowser_Navigated(object sender, NavigationEventArgs e)
        {
            try
            {
                if (e.Uri.AbsoluteUri.StartsWith(RedirectUri) && e.Uri.Query.Contains("post_id="))
                {
                    MessageBox.Show("Your heart rate has been shared on Facebook.", "easyHeartRate", MessageBoxButton.OK);
                    NavigationService.GoBack();
                }
            }
            catch
            { }
        }
    }
}
