/*
 * Lets the user choose the measuring mode stored under "modes": on arrival the stored mode checks
 * its radio button, and checking any button stores that button's content as the mode.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;

namespace easyHeartRate
{
    public partial class Settings : PhoneApplicationPage
    {
        public Settings()
        {
            InitializeComponent();
        }

        #region modes
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                string mode = (string)IsolatedStorageSettings.ApplicationSettings["modes"];
                radioSpeedy.IsChecked = (mode == "speedy");
                radioBalanced.IsChecked = (mode == "balanced");
                radioAccurate.IsChecked = (mode == "accurate");
                base.OnNavigatedTo(e);
            }
            catch
            { }
        }

        private void mode_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // The content itself is stored, so it must read exactly speedy, balanced or
                // accurate for OnNavigatedTo to check a button again on the next visit.
                IsolatedStorageSettings.ApplicationSettings["modes"] = (string)((RadioButton)sender).Content;
            }
            catch
            { }
        }
        #endregion
    }
}
