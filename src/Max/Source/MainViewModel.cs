/*
 * Holds the measurement history that HistoryPage lists. LoadData clears Items before reading, so
 * repeated visits don't duplicate entries, then adds one item per line of history.txt from the
 * app's isolated storage. With no such file the list stays empty, and IsDataLoaded becomes true
 * either way.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;

namespace easyHeartRate
{
    public class MainViewModel
    {
        public ObservableCollection<string> Items { get; private set; }

        public bool IsDataLoaded { get; private set; }

        public MainViewModel()
        {
            Items = new ObservableCollection<string>();
        }

        #region history
        // The saved measurements: the lines of history.txt, one a measurement.
        public void LoadData()
        {
            Items.Clear();
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoStore.FileExists("history.txt"))
                {
                    using (StreamReader sr = new StreamReader(isoStore.OpenFile("history.txt", FileMode.Open)))
                    {
                        string line;
                        // A blank line becomes an empty item.
                        while ((line = sr.ReadLine()) != null)
                        {
                            Items.Add(line);
                        }
                    }
                }
            }
            IsDataLoaded = true;
        }
        #endregion
    }
}
