/*
 * Lists the saved measurements: every visit reloads the history through the shared view model and
 * binds its Items to the list; an exception while loading is swallowed and the list is not
 * rebound.
 */
using System;
using Microsoft.Phone.Controls;

namespace easyHeartRate
{
    public partial class HistoryPage : PhoneApplicationPage
    {
        public HistoryPage()
        {
            InitializeComponent();
        }

        #region history
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                App.ViewModel.LoadData();
                lstHistory.ItemsSource = App.ViewModel.Items;
                base.OnNavigatedTo(e);
            }
            catch
            { }
        }
        #endregion
    }
}
