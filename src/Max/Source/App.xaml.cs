/*
 * Starts the app: it makes a PhoneApplicationFrame the root visual, hands out one shared
 * MainViewModel through the static ViewModel property, and stores the default measuring mode the
 * first time the app runs. The view model is built on first access and reused afterwards, so every
 * page that reads App.ViewModel sees the same Items.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.Controls;

namespace easyHeartRate
{
    public partial class App : Application
    {
        #region viewmodel
        private static MainViewModel viewModel = null;

        public static MainViewModel ViewModel
        {
            get
            {
                if (viewModel == null)
                {
                    viewModel = new MainViewModel();
                }
                return viewModel;
            }
        }
        #endregion

        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            InitializeComponent();
            RootFrame = new PhoneApplicationFrame();
            RootVisual = RootFrame;

            #region settings
            // MainPage reads the measuring mode on every tick; until Settings is opened it is "balanced".
            if (!IsolatedStorageSettings.ApplicationSettings.Contains("modes"))
            {
                IsolatedStorageSettings.ApplicationSettings["modes"] = "balanced";
            }
            #endregion
        }
    }
}
