/*
 * Reports whether the app runs under a trial licence, asking the marketplace licence on each call.
 */
using System;
using Microsoft.Phone.Marketplace;

namespace easyHeartRate
{
    public class NetworkServices
    {
        #region trial
        public static bool IsTrial()
        {
            return new LicenseInformation().IsTrial();
        }
        #endregion
    }
}
