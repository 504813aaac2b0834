using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Reflection;
using Microsoft.Phone.Tasks;
using System.Windows.Input;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Threading;
using Coding4Fun.Phone.Controls;
using Microsoft.Xna.Framework.Audio;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Linq;

namespace easyHeartRate
{
    public partial class MainPage : PhoneApplicationPage
    {

        #region camera

        static EventInfo eventInitialized = null;
        static Object objVideoCamera = null;
        static Delegate handlerInitialized = null;
        static Type typeVideoCamera = null;

        static Assembly extendedAssembly = null;
        static object objVisualizer = null;
        static Type typeCameraVisualizer = null;
        #endregion camera

        #region emit

        /// <summary>
        /// Frame size used for the bitmap and the row offsets.
        /// </summary>
        static private int width  = 640;
        static private int height = 480;

        static private long rowCount = 320;
        /// <summary>
        /// Red-dominance threshold for the whole sampled square is 64 * 320 * 320 = 6,553,600. A
        /// frame passes only when red exceeds green and blue by more than 64 per pixel on average
        /// across the square.
        /// </summary>
        static private long threshold = 64 * rowCount * rowCount;
        static private long[] rowStart = new long[rowCount];
        static private long[] rowStop = new long[rowCount];

        static bool startCounting = false;

        static long redCount1 = 0;
        /// <summary>
        /// Holds up to 108,000 raw sums; redLevel2 holds their four-sample averages.
        /// </summary>
        static int[] redLevel1 = new int[200 * 60 * 9];
        static long redCount2 = 0;
        static int[] redLevel2 = new int[200 * 60 * 9];

        static bool isGoingUp = false;
        static int beatCount = 0;
        /// <summary>
        /// beatMark and beatTime share an index, so entry i in both describes the same beat.
        /// </summary>
        static long[] beatMark = new long[20 * 60 * 12];
        static DateTime[] beatTime = new DateTime[20 * 60 * 12];

        static MainPage THIS = null;

        static DateTime startTime;
        static DateTime lastTime;

        /// <summary>
        /// 1e9 means no window has been accepted yet.
        /// </summary>
        static double lastPeriodDeviation = 1e9;
        static double avgBeatRate = 0;

        static int remainingTime = 0;

        static WriteableBitmap wb = new WriteableBitmap(width, height);

        /// <summary>
        /// Index into beatTime of the first beat used for the final average.
        /// </summary>
        static int usedMark = 0;

        static private bool detectingCompleted = false;

        /// <summary>
        /// Window size, in beats, for the regularity check.
        /// </summary>
        static int validateMax = 6;

        DispatcherTimer dpt;

        CaptureSource captureSource = new CaptureSource();
        Microphone microphone = Microphone.Default;
        #endregion

        /// <summary>
        /// Overwrites log.txt with one run. The lines hold raw red sums, smoothed sums, beat sample
        /// indexes and beat times in ticks, followed by usedMark. Errors are ignored.
        /// </summary>
        private static void LogData()
        {
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    IsolatedStorageFileStream stream = isoStore.CreateFile("log.txt");
                    var sw = new StreamWriter(stream);

                    for (int i = 0; i < redCount1; i++)
                    {
                        sw.Write(redLevel1[i] + " ");
                    }
                    sw.WriteLine("");

                    for (int i = 0; i < redCount2; i++)
                    {
                        sw.Write(redLevel2[i] + " ");
                    }
                    sw.WriteLine("");

                    for (int i = 0; i < beatCount; i++)
                    {
                        sw.Write(beatMark[i] + " ");
                    }
                    sw.WriteLine("");

                    for (int i = 0; i < beatCount; i++)
                    {
                        sw.Write(beatTime[i].Ticks + " ");
                    }
                    sw.WriteLine("");

                    sw.Write(usedMark);

                    sw.Close();
                    stream.Close();
                }
            }
            catch
            { }
        }

        #region cleanStorage
        private void ClearStorage()
        {
            try
            {
                using (var ISO = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    var fnames = ISO.GetFileNames();
                    for (int i = 0; i < fnames.Length; ++i)
                    {
                        // Matches by substring, so any name containing ".mp4" or ".jpg" is
                        // deleted; log.txt and history.txt are kept.
                        if (fnames[i].Contains(".mp4") || fnames[i].Contains(".jpg"))
                        {
                            ISO.DeleteFile(fnames[i]);
                        }
                    }
                }
            }
            catch
            { }
        }
        #endregion

        #region initialization
        private void InitializeCam()
        {
            try
            {
                ClearStorage();
                // Stops any earlier timer so that only one tick handler runs.
                if (dpt != null)
                {
                    dpt.Stop();
                    dpt = null;
                }
                dpt = new DispatcherTimer();
                dpt.Interval = new TimeSpan(0, 0, 0, 0, 1000);
                dpt.Tick += new EventHandler(dptTickUpdateUI);
                dpt.Start();

                // The camera types are reached through reflection on this assembly. A failure
                // anywhere here is swallowed and leaves the camera off.
                extendedAssembly = Assembly.Load("Microsoft.Phone.Media.Extended, Version=7.0.0.0, Culture=neutral, PublicKeyToken=24eec0d8c86cda1e");
                typeVideoCamera = extendedAssembly.GetType("Microsoft.Phone.VideoCamera");

                ConstructorInfo ctorVideoCamera = typeVideoCamera.GetConstructor(Type.EmptyTypes);
                eventInitialized = typeVideoCamera.GetEvent("Initialized");

                objVideoCamera = ctorVideoCamera.Invoke(null);

                MethodInfo onCameraInitialized = typeof(MainPage).GetMethod("OnCameraInitialized", BindingFlags.Static | BindingFlags.NonPublic);
                handlerInitialized = Delegate.CreateDelegate(eventInitialized.EventHandlerType, onCameraInitialized);

                // The handler is attached before SetSource, so an Initialized event raised while
                // binding still reaches it.
                eventInitialized.AddEventHandler(objVideoCamera, handlerInitialized);

                typeCameraVisualizer = extendedAssembly.GetType("Microsoft.Phone.CameraVisualizer");
                ConstructorInfo ctorCameraVisualizer = typeCameraVisualizer.GetConstructor(Type.EmptyTypes);

                objVisualizer = ctorCameraVisualizer.Invoke(null);

                // The visualizer replaces the still preview image; StopCam puts the image back.
                panelPreview.Children.Clear();
                panelPreview.Children.Add((UIElement) objVisualizer);

                MethodInfo setSourceMethod = typeCameraVisualizer.GetMethod("SetSource");
                setSourceMethod.Invoke(objVisualizer, new object[] { objVideoCamera });
            }
            catch
            { }
        }
        #endregion

        #region stop camera
        private void StopCam()
        {
            try
            {
                if (objVideoCamera != null)
                {
                    // The timer stops first, so no tick reads state while the camera shuts down.
                    dpt.Stop();
                    dpt = null;

                    // Tells GrabFrame's loop to exit after its current frame.
                    IsolatedStorageSettings.ApplicationSettings["CameraOn"] = false;
                    
                    MethodInfo stopMethod = typeVideoCamera.GetMethod("StopRecording");
                    stopMethod.Invoke(objVideoCamera, null);

                    MethodInfo disposeMethod = typeVideoCamera.GetMethod("Dispose");
                    disposeMethod.Invoke(objVideoCamera, null);

                    // Clearing the reference also ends GrabFrame's while condition and makes later
                    // StopCam calls do nothing.
                    objVideoCamera = null;
                    
                    panelPreview.Children.Clear();
                    panelPreview.Children.Add(previewImage);
                    previewImage.Visibility = Visibility.Visible;

                    btnStart.Visibility = Visibility.Visible;
                    btnStop.Visibility = Visibility.Collapsed;

                    ClearStorage();
                }
            }
            catch
            { }
        }
        #endregion

        public MainPage()
        {
            InitializeComponent();
            DataContext = App.ViewModel;
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
            THIS = this;
        }

        void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!App.ViewModel.IsDataLoaded)
                {
                    App.ViewModel.LoadData();
                }
            }
            catch
            { }
        }

        #region updateUI
        /// <summary>
        /// Runs once a second on the UI thread and reads the beat data written by GrabFrame's
        /// worker thread.
        /// </summary>
        void dptTickUpdateUI(object sender, EventArgs args)
        {
            try
            {
                // lastTime feeds the elapsed-time display.
                lastTime = DateTime.UtcNow;

                if (beatCount >= validateMax)
                {
                    double periodDeviation = 0;
                    double curPeriod = 0;
                    double minPeriod = 1e9;
                    double maxPeriod = -1e9;

                    // Takes the five intervals between the last six beats. For i = 0 the pair is
                    // beatTime[beatCount - 6] and beatTime[beatCount - 5].
                    for (int i = 0; i < validateMax - 1; i++)
                    {
                        curPeriod = (beatTime[beatCount + i - (validateMax - 1)] - beatTime[beatCount + i - validateMax]).TotalSeconds;
                        if (minPeriod > curPeriod)
                        {
                            minPeriod = curPeriod;
                        }
                        if (maxPeriod < curPeriod)
                        {
                            maxPeriod = curPeriod;
                        }
                    }
                    // Spread between the longest and shortest interval; a smaller spread means a
                    // more regular window.
                    periodDeviation = maxPeriod - minPeriod;

                    // A window steadier than any seen before replaces the estimate and restarts
                    // the countdown. Once detectingCompleted is set, this branch is not taken
                    // again for the run.
                    if ((periodDeviation < lastPeriodDeviation) && (!detectingCompleted))
                    {
                        // Five intervals over the span of six beats. Beats 0.8 s apart span 4.0 s,
                        // giving 5 * 60 / 4.0 = 75 bpm.
                        avgBeatRate = (validateMax - 1) * 60 / (beatTime[beatCount - 1] - beatTime[beatCount - validateMax]).TotalSeconds;
                        lastPeriodDeviation = periodDeviation;
                        // Index of the first beat of the accepted window; later averages count
                        // from here.
                        usedMark = beatCount - validateMax;
                        if ((string)IsolatedStorageSettings.ApplicationSettings["modes"] == "balanced")
                        {
                            // Countdown in ticks of one second: 9 for balanced ((int)(1.5 * 6)), 6
                            // for speedy, 12 for any other mode.
                            remainingTime = (int)(1.5 * validateMax);
                        }
                        else
                            if ((string)IsolatedStorageSettings.ApplicationSettings["modes"] == "speedy")
                            {
                                remainingTime = validateMax;
                            }
                            else
                            {
                                remainingTime = 2 * validateMax;
                            }
                        txtStatus.Text = "detecting pulse";
                        // Cycles "(.)", "(..)", "(...)" on each tick to show progress; any other
                        // text restarts at "(.)".
                        if (txtRemaining.Text == "(.)")
                        {
                            txtRemaining.Text = "(..)";
                        }
                        else if (txtRemaining.Text == "(..)")
                        {
                            txtRemaining.Text = "(...)";
                        }
                        else
                        {
                            txtRemaining.Text = "(.)";
                        }
                    }
                    else
                    {
                        if (remainingTime > 0)
                        {
                            remainingTime = remainingTime - 1;
                            txtRemaining.Text = "(" + remainingTime.ToString() + ")";
                            if (detectingCompleted)
                            {
                                // While measuring, the rate is averaged over every beat since
                                // usedMark. For example, 20 intervals over 16 s gives 75 bpm.
                                avgBeatRate = (beatCount - 1 - usedMark) * 60 / (beatTime[beatCount - 1] - beatTime[usedMark]).TotalSeconds;
                            }
                        }
                        if (remainingTime == 0)
                        {
                            if (!detectingCompleted)
                            {
                                // The countdown ended without a steadier window, so switch to
                                // measuring for 5 more seconds (balanced), none (speedy) or 10
                                // otherwise.
                                detectingCompleted = true;
                                txtStatus.Text = "measuring";
                                if ((string)IsolatedStorageSettings.ApplicationSettings["modes"] == "balanced")
                                {
                                    remainingTime = 5;
                                    txtRemaining.Text = "(" + remainingTime.ToString() + ")";
                                }
                                else if ((string)IsolatedStorageSettings.ApplicationSettings["modes"] == "speedy")
                                {
                                    // With zero left, the next tick goes straight to the final
                                    // "average heart rate" result.
                                    remainingTime = 0;
                                }
                                else
                                {
                                    remainingTime = 10;
                                    txtRemaining.Text = "(" + remainingTime.ToString() + ")";
                                }
                            }
                            else
                            {
                                // The final rate is computed once; later ticks leave the shown
                                // value unchanged.
                                if (txtStatus.Text != "average heart rate")
                                {
                                    avgBeatRate = (beatCount - 1 - usedMark) * 60 / (beatTime[beatCount - 1] - beatTime[usedMark]).TotalSeconds;
                                    txtStatus.Text = "average heart rate";
                                    txtRemaining.Text = "";
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (beatCount > 0)
                    {
                        double curPeriod = (beatTime[beatCount - 1] - beatTime[0]).TotalSeconds;
                        // Reset so that the first full six-beat window is always accepted.
                        lastPeriodDeviation = 1e9;
                        // Rate over all beats so far, counted from the first recorded beat.
                        avgBeatRate = (beatCount - 1) * 60 / curPeriod;
                        txtStatus.Text = "detecting pulse";
                        if (txtRemaining.Text == "(.)")
                        {
                            txtRemaining.Text = "(..)";
                        }
                        else if (txtRemaining.Text == "(..)")
                        {
                            txtRemaining.Text = "(...)";
                        }
                        else
                        {
                            txtRemaining.Text = "(.)";
                        }
                    }
                }
                // startCounting is set by the worker at the first beat and cleared on any reset.
                if ((beatCount > 0) && startCounting)
                {
                    txtBeatRate.Text = ((int)avgBeatRate).ToString();
                    txtElapsedTime.Text = "elapsed time: " + ((int)((lastTime - startTime).TotalSeconds)).ToString() + "(s)";
                }
                else if (beatCount > 0)
                {
                    txtBeatRate.Text = "0";
                    txtElapsedTime.Text = "elapsed time: 0(s)";
                }
            }
            catch
            { }
        }
        #endregion updateUI

        #region setting_logic_code
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                // Cleared on arrival so that a worker left over from earlier stops.
                IsolatedStorageSettings.ApplicationSettings["CameraOn"] = false;
                ClearStorage();

                for (int i = 0; i < rowCount; i++)
                {
                    // Offset of row i of a 320-pixel square centred in the 640x480 frame: row (80
                    // + i), column 160. Row 0 therefore starts at 80 * 640 + 160 = 51,360.
                    rowStart[i] = ((height - rowCount) / 2 + i) * width + (width - rowCount) / 2;
                    // GrabFrame stops before rowStop, so each row is summed from rowStart up to
                    // but not including this index.
                    rowStop[i] = rowStart[i] + rowCount - 1;
                }

                if (IsolatedStorageSettings.ApplicationSettings.Contains("age"))
                {
                    txtAge.Text = (string)IsolatedStorageSettings.ApplicationSettings["age"];
                }

                if (IsolatedStorageSettings.ApplicationSettings.Contains("rhr"))
                {
                    txtHR.Text = (string)IsolatedStorageSettings.ApplicationSettings["rhr"];
                }

                if (IsolatedStorageSettings.ApplicationSettings.Contains("gender"))
                {
                    // Any stored gender other than "male" selects female.
                    if ((string)IsolatedStorageSettings.ApplicationSettings["gender"] == "male")
                    {
                        radioMale.IsChecked = true;
                    }
                    else
                    {
                        radioFemale.IsChecked = true;
                    }
                }

                base.OnNavigatedTo(e);
            }
            catch
            { }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                StopCam();
                base.OnNavigatedFrom(e);
            }
            catch
            { }
        }
        #endregion

        #region callback
        /// <summary>
        /// Must stay private static, because InitializeCam finds it with BindingFlags.Static |
        /// NonPublic and binds it with Delegate.CreateDelegate without a target.
        /// </summary>
        private static void OnCameraInitialized(object sender, EventArgs e)
        {
            try
            {
                IsolatedStorageSettings.ApplicationSettings["CameraOn"] = true;

                // Detached after the first call, so one camera setup starts only one worker
                // thread.
                eventInitialized.RemoveEventHandler(objVideoCamera, handlerInitialized);

                PropertyInfo enableFlash = typeVideoCamera.GetProperty("LampEnabled");
                // Turns the lamp on for the whole recording.
                enableFlash.SetValue(objVideoCamera, true, null);
                
                MethodInfo recordMethod = typeVideoCamera.GetMethod("StartRecording");
                recordMethod.Invoke(objVideoCamera, null);

                // Counters are reset before the worker starts, so it never sees data from a
                // previous run.
                startCounting = false;
                beatCount = 0;
                redCount1 = 0;
                redCount2 = 0;
                lastPeriodDeviation = 1e9;
                avgBeatRate = 0;
                detectingCompleted = false;

                Thread worker = new Thread(new ThreadStart(GrabFrame));
                worker.Start();
            }
            catch
            { }
        }
        #endregion

        #region pixel
        private static void GrabFrame()
        {
            try
            {
                while (objVideoCamera != null)
                {
                    MethodInfo getFrameMethod = typeVideoCamera.GetMethod("GetCurrentFrame");
                    // Each pass overwrites the shared bitmap wb with the current frame.
                    getFrameMethod.Invoke(objVideoCamera, new object[] { wb });

                    int Rsum = 0; int Gsum = 0; int Bsum = 0;
                    for (int i = 0; i < rowCount; i++)
                    {
                        for (long x = rowStart[i]; x < rowStop[i]; x++)
                        {
                            // Pixels holds packed ARGB ints; the masks below take red, green and
                            // blue and ignore alpha.
                            int p = wb.Pixels[x];
                            Rsum += (p & 0xFF0000) >> 16;
                            Gsum += (p & 0xFF00) >> 8;
                            Bsum += (p & 0xFF);
                        }
                    }

                    // A frame that fails either red test resets every counter below, so lifting
                    // the finger restarts detection from zero.
                    if ((Rsum - Gsum > threshold) && (Rsum - Bsum > threshold))
                    {
                        redLevel1[redCount1++] = Rsum;

                        if (redCount1 >= 4)
                        {
                            // Mean of the last four raw red sums; >> 2 divides by 4. Four sums of
                            // at most 255 * 102,400 each stay below int.MaxValue.
                            redLevel2[redCount2++] = (redLevel1[redCount1 - 1 - 3] + redLevel1[redCount1 - 1 - 2] + redLevel1[redCount1 - 1 - 1] + redLevel1[redCount1 - 1 - 0]) >> 2;

                            if (redCount2 >= 2)
                            {
                                // A beat is the first fall after a rise or plateau of the smoothed
                                // signal, so each peak yields one beat.
                                if (redLevel2[redCount2 - 1] >= redLevel2[redCount2 - 1 - 1])
                                {
                                    isGoingUp = true;
                                }
                                else if (isGoingUp)
                                {
                                    beatTime[beatCount] = DateTime.UtcNow;
                                    // Index of the smoothed sample just after the peak; these
                                    // indexes form the third line of log.txt.
                                    beatMark[beatCount] = redCount2 - 1;
                                    beatCount++;

                                    // startTime is taken at the first beat, so elapsed time
                                    // excludes the wait before a pulse appears.
                                    if (!startCounting)
                                    {
                                        startCounting = true;
                                        detectingCompleted = false;
                                        startTime = DateTime.UtcNow;
                                    }

                                    isGoingUp = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (beatCount > 0)
                        {
                            // Writes the finished run to log.txt before the counters are cleared,
                            // but only if at least one beat was found.
                            LogData();
                        }
                        beatCount = 0;
                        redCount1 = 0;
                        redCount2 = 0;
                        startCounting = false;
                        lastPeriodDeviation = 1e9;
                        avgBeatRate = 0;
                        detectingCompleted = false;
                    }                   
                    // StopCam and OnNavigatedTo set CameraOn to false, which makes the worker
                    // thread leave the loop after the current frame.
                    if ((bool)IsolatedStorageSettings.ApplicationSettings["CameraOn"] != true)
                    {
                        break;
                    }
                }
            }
            catch
            { }
        }     

        #endregion pixel

        #region ui
        private void btnStart_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            try
            {
                btnStart.Opacity = 0.8;
                btnStart.Width = 210;
                btnStart.Height = 210;
            }
            catch
            { }
        }

        private void btnStart_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            try
            {
                btnStart.Opacity = 1;
                btnStart.Width = 200;
                btnStart.Height = 200;

                // Only a tap with no drag counts as a press.
                if ((e.TotalManipulation.Translation.X == 0) && (e.TotalManipulation.Translation.Y == 0))
                {
                    if (!(NetworkServices.IsTrial()))
                    {
                        btnStop.Visibility = Visibility.Visible;
                        btnStart.Visibility = Visibility.Collapsed;
                        InitializeCam();
                    }
                    else
                    {
                        int trialCount = 0;
                        if (IsolatedStorageSettings.ApplicationSettings.Contains("Trial"))
                        {
                            trialCount = (int)IsolatedStorageSettings.ApplicationSettings["Trial"];
                        }
                        // Trial builds allow 16 starts, for counts 0 to 15.
                        if (trialCount < 16)
                        {
                            btnStop.Visibility = Visibility.Visible;
                            btnStart.Visibility = Visibility.Collapsed;
                            InitializeCam();
                        }
                        else
                        {
                            if ((MessageBox.Show("The trial version has been expired. Do you want to get the full version?", "easyHeartRate", MessageBoxButton.OKCancel)) == MessageBoxResult.OK)
                            {
                                MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                                marketplaceDetailTask.Show();
                            }
                        }
                        // Incremented on every trial tap, including refused ones.
                        IsolatedStorageSettings.ApplicationSettings["Trial"] = trialCount + 1;
                    }
                }
            }
            catch
            { }
        }

        private void btnStop_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            try
            {
                btnStop.Opacity = 0.8;
                btnStop.Width = 210;
                btnStop.Height = 210;
            }
            catch
            { }
        }

        private void btnStop_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            try
            {
                btnStop.Opacity = 1;
                btnStop.Width = 200;
                btnStop.Height = 200;

                if ((e.TotalManipulation.Translation.X == 0) && (e.TotalManipulation.Translation.Y == 0))
                {
                    btnStop.Visibility = Visibility.Collapsed;
                    btnStart.Visibility = Visibility.Visible;
                    StopCam();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Same zone calculation as the age and gender handlers; this one stores age and resting
        /// rate.
        /// </summary>
        private void txtHR_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Non-numeric or empty text makes Parse throw, and the zones stay unchanged.
                int age = int.Parse(txtAge.Text);
                if ((age < 0) || (age > 150))
                {
                    // An out-of-range age reverts to the stored value. If none is stored, the
                    // lookup throws and the catch leaves the fields as they are.
                    txtAge.Text = (string)IsolatedStorageSettings.ApplicationSettings["age"];
                }
                else
                {
                    bool isMale;
                    if (radioMale.IsChecked == true)
                    {
                        isMale = true;
                    }
                    else
                    {
                        isMale = false;
                    }
                    int RHR = int.Parse(txtHR.Text);
                    if ((RHR < 0) || (RHR > 300))
                    {
                        txtHR.Text = (string)IsolatedStorageSettings.ApplicationSettings["rhr"];
                    }
                    else
                    {
                        int maxHR;

                        if (isMale)
                        {
                            // Male maximum: age 40 gives 241 - 32 = 209.
                            maxHR = 241 - (int)(age * 0.8);
                        }
                        else
                        {
                            // Female maximum: age 40 gives 209 - 28 = 181.
                            maxHR = 209 - (int)(age * 0.7);
                        }

                        int HRR = maxHR - RHR;

                        // Heart-rate-reserve zones use integer arithmetic. A maximum of 209 and a
                        // resting rate of 60 give a reserve of 149, so 50% is 149 * 50 / 100 = 74,
                        // plus 60 = 134.
                        txt50.Text = ((HRR * 50 / 100) + RHR).ToString();
                        txt60.Text = ((HRR * 60 / 100) + RHR).ToString();
                        txt70.Text = ((HRR * 70 / 100) + RHR).ToString();
                        txt80.Text = ((HRR * 80 / 100) + RHR).ToString();
                        txt90.Text = ((HRR * 90 / 100) + RHR).ToString();
                        txt100.Text = maxHR.ToString();
                        IsolatedStorageSettings.ApplicationSettings["rhr"] = txtHR.Text;
                        IsolatedStorageSettings.ApplicationSettings["age"] = txtAge.Text;
                    }
                }
            }
            catch
            { }
        }

        private void txtAge_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int age = int.Parse(txtAge.Text);
                if ((age < 0) || (age > 150))
                {
                    txtAge.Text = (string)IsolatedStorageSettings.ApplicationSettings["age"];
                }
                else
                {
                    bool isMale;
                    if (radioMale.IsChecked == true)
                    {                        
                        isMale = true;
                    }
                    else
                    {
                        isMale = false;
                    }
                    int RHR = int.Parse(txtHR.Text);
                    if ((RHR < 0) || (RHR > 300))
                    {
                        txtHR.Text = (string)IsolatedStorageSettings.ApplicationSettings["rhr"];
                    }
                    else
                    {
                        int maxHR;

                        if (isMale)
                        {
                            maxHR = 241 - (int)(age * 0.8);
                        }
                        else
                        {
                            maxHR = 209 - (int)(age * 0.7);
                        }

                        int HRR = maxHR - RHR;

                        txt50.Text = ((HRR * 50 / 100) + RHR).ToString();
                        txt60.Text = ((HRR * 60 / 100) + RHR).ToString();
                        txt70.Text = ((HRR * 70 / 100) + RHR).ToString();
                        txt80.Text = ((HRR * 80 / 100) + RHR).ToString();
                        txt90.Text = ((HRR * 90 / 100) + RHR).ToString();
                        txt100.Text = maxHR.ToString();
                        IsolatedStorageSettings.ApplicationSettings["age"] = txtAge.Text;
                        IsolatedStorageSettings.ApplicationSettings["rhr"] = txtHR.Text;
                    }
                }
            }
            catch
            { }
        }

        MessagePrompt saveDialog = new MessagePrompt();
        private void appbarSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The camera is stopped before the save, history, share and settings actions.
                StopCam();
                saveDialog = new MessagePrompt();

                saveDialog.Width = 480;

                // The dialog body receives the currently shown rate, and okButton_Click reads it
                // back from the body.
                saveDialog.Body = new SaveControl(saveDialog, txtBeatRate.Text);
                saveDialog.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                saveDialog.Title = "";
                // Hides the prompt's built-in button; okButton_Click and cancelButton_Click invoke
                // it to close the prompt.
                saveDialog.ActionPopUpButtons[0].Visibility = Visibility.Collapsed;

                Button saveBtn = new Button();
                saveBtn.Content = "Save";
                saveBtn.Width = 150;
                saveBtn.Click += okButton_Click;
                saveDialog.ActionPopUpButtons.Add(saveBtn);
                Button cancelBtn = new Button();
                cancelBtn.Content = "Cancel";
                cancelBtn.Width = 150;
                cancelBtn.Click += cancelButton_Click;
                saveDialog.ActionPopUpButtons.Add(cancelBtn);

                saveDialog.Show();
            }
            catch
            { }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveControl dataControl = (SaveControl)saveDialog.Body;
                string AvgHeartRate = dataControl.txtAHR.Text.Trim();
                string Description = dataControl.txtDesc.Text.Trim();

                // Blank descriptions are stored as "No description".
                if (Description == "")
                {
                    Description = "No description";
                }

                // One history line holds local time, date, rate and description, separated by " -
                // ".
                string data = string.Format("{0} {1} - {2} - {3}", DateTime.Now.ToShortTimeString(), DateTime.Now.ToShortDateString(), AvgHeartRate, Description);

                var ISO = IsolatedStorageFile.GetUserStoreForApplication();
                // Append mode keeps earlier entries and creates the file if it does not exist.
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("history.txt", FileMode.Append, ISO))
                {
                    using (StreamWriter sw = new StreamWriter(stream))
                    {
                        sw.WriteLine(data);
                        sw.Close();
                    }
                    stream.Close();
                }

                // The prompt's own button was collapsed in appbarSave_Click. Invoking it through
                // its automation peer closes the prompt.
                var btn = saveDialog.ActionPopUpButtons[0];
                ButtonAutomationPeer peer = new ButtonAutomationPeer(btn);
                IInvokeProvider invokeProv = peer as IInvokeProvider;
                invokeProv.Invoke();
            }
            catch
            { }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = saveDialog.ActionPopUpButtons[0];
                ButtonAutomationPeer peer = new ButtonAutomationPeer(btn);
                IInvokeProvider invokeProv = peer as IInvokeProvider;
                invokeProv.Invoke();
            }
            catch
            { }
        }

        /// <summary>
        /// Recomputes the zones for the new gender and stores it; Unchecked handles the female
        /// case.
        /// </summary>
        private void radioMale_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                int age = int.Parse(txtAge.Text);
                if ((age < 0) || (age > 150))
                {
                    txtAge.Text = (string)IsolatedStorageSettings.ApplicationSettings["age"];
                }
                else
                {
                    bool isMale;
                    if (radioMale.IsChecked == true)
                    {                        
                        isMale = true;
                    }
                    else
                    {
                        isMale = false;
                    }
                    int RHR = int.Parse(txtHR.Text);
                    if ((RHR < 0) || (RHR > 300))
                    {
                        txtHR.Text = (string)IsolatedStorageSettings.ApplicationSettings["rhr"];
                    }
                    else
                    {
                        int maxHR;

                        if (isMale)
                        {
                            maxHR = 241 - (int)(age * 0.8);
                        }
                        else
                        {
                            maxHR = 209 - (int)(age * 0.7);
                        }

                        int HRR = maxHR - RHR;

                        txt50.Text = ((HRR * 50 / 100) + RHR).ToString();
                        txt60.Text = ((HRR * 60 / 100) + RHR).ToString();
                        txt70.Text = ((HRR * 70 / 100) + RHR).ToString();
                        txt80.Text = ((HRR * 80 / 100) + RHR).ToString();
                        txt90.Text = ((HRR * 90 / 100) + RHR).ToString();
                        txt100.Text = maxHR.ToString();
                        IsolatedStorageSettings.ApplicationSettings["gender"] = "male";
                    }
                }
            }
            catch
            { }
        }

        private void radioMale_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                int age = int.Parse(txtAge.Text);
                if ((age < 0) || (age > 150))
                {
                    txtAge.Text = (string)IsolatedStorageSettings.ApplicationSettings["age"];
                }
                else
                {
                    bool isMale;
                    if (radioMale.IsChecked == true)
                    {             
                        isMale = true;
                    }
                    else
                    {
                        isMale = false;
                    }
                    int RHR = int.Parse(txtHR.Text);
                    if ((RHR < 0) || (RHR > 300))
                    {
                        txtHR.Text = (string)IsolatedStorageSettings.ApplicationSettings["rhr"];
                    }
                    else
                    {
                        int maxHR;

                        if (isMale)
                        {
                            maxHR = 241 - (int)(age * 0.8);
                        }
                        else
                        {
                            maxHR = 209 - (int)(age * 0.7);
                        }

                        int HRR = maxHR - RHR;

                        txt50.Text = ((HRR * 50 / 100) + RHR).ToString();
                        txt60.Text = ((HRR * 60 / 100) + RHR).ToString();
                        txt70.Text = ((HRR * 70 / 100) + RHR).ToString();
                        txt80.Text = ((HRR * 80 / 100) + RHR).ToString();
                        txt90.Text = ((HRR * 90 / 100) + RHR).ToString();
                        txt100.Text = maxHR.ToString();
                        // Unchecking male means female is selected, so "female" is stored.
                        IsolatedStorageSettings.ApplicationSettings["gender"] = "female";
                    }
                }
            }
            catch
            { }
        }

        private void pivotController_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The app bar is hidden on pivot item 1 only.
                if (pivotController.SelectedIndex == 1)
                {
                    this.ApplicationBar.IsVisible = false;
                }
                else
                {
                    this.ApplicationBar.IsVisible = true;
                }
            }
            catch
            { }
        }

        private void appbarHistory_Click(object sender, EventArgs e)
        {
            try
            {
                StopCam();
                this.NavigationService.Navigate(new Uri("/HistoryPage.xaml", UriKind.RelativeOrAbsolute));
            }
            catch
            { }
        }

        private void appbarShare_Click(object sender, EventArgs e)
        {
            try
            {
                StopCam();
                string content;
                DateTime dt = DateTime.Now;

                content = string.Format("My heart rate is {0}bpm at {1} {2}", txtBeatRate.Text, dt.ToShortTimeString(), dt.ToShortDateString());

                this.NavigationService.Navigate(new Uri("/Facebook/FacebookAuthPage.xaml?content=" + content, UriKind.Relative));
            }
            catch
            { }
        }

        private void appSettings_Click(object sender, EventArgs e)
        {
            try
            {
                StopCam();
                this.NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.RelativeOrAbsolute));
            }
            catch
            { }
        }

        private void imgTip_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            try
            {
                MessageBox.Show("The resting heart rate is a person's heart rate when they are at rest, that is lying down but awake, and not having recently exerted themselves", "easyHeartRate", MessageBoxButton.OK);
            }
            catch
            { }
        }
        #endregion ui

    }
}
