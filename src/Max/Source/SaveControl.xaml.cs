using System;
using System.Windows.Controls;
using Coding4Fun.Phone.Controls;

namespace easyHeartRate
{
    public partial class SaveControl : UserControl
    {
        // The body of MainPage's save prompt: the heart rate to save and its description.
        public SaveControl(MessagePrompt prompt, string heartRate)
        {
            InitializeComponent();
            txtAHR.Text = heartRate;
        }
    }
}
