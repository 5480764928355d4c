/*
 * Holds process-wide device and locale values read from platform services registered with the
 * Xamarin.Forms DependencyService. Initialize must run before LanguageCode, SystemVersion,
 * DeviceOs, DeviceId and AppVersion hold anything, and it throws NotImplementedException when
 * either the locale or the device service cannot be resolved. The orientation getter shares the
 * cached deviceInfo field and resolves it on first use, so it does not depend on Initialize.
 */
using System;
using Xamarin.Forms;
using Valsaria.Utils;

namespace Valsaria
{
    public static class Configs
    {
        public static IDeviceInfo deviceInfo { get; set; }

        public static string LanguageCode { get; set; }

        public static string SystemVersion { get; set; }

        public static string DeviceOs { get; set; }

        public static string DeviceId { get; set; }


        public static string AppVersion { get; set; }

        public static DeviceOrientation CurrentDeviceOrientation
        {
            get
            {
                if (deviceInfo == null)
                {
                    deviceInfo = DependencyService.Get<IDeviceInfo>();
                }
                // Equal height and width count as Landscape; for example, an 800 by 800 screen
                // gives Landscape.
                if (deviceInfo.ScreenHeight > deviceInfo.ScreenWidth)
                {
                    return DeviceOrientation.Portrait;
                }
                else
                {
                    return DeviceOrientation.Landscape;
                }
            }
        }

        public static void Initialize()
        {
            var localeInfo = DependencyService.Get<ILocaleInfo>();

            if (deviceInfo == null)
            {
                deviceInfo = DependencyService.Get<IDeviceInfo>();
            }

            if (localeInfo != null)
            {
                LanguageCode = localeInfo.LanguageCode;
            }
            else
            {
                throw new NotImplementedException();
            }

            if (deviceInfo != null)
            {
                SystemVersion = deviceInfo.SystemVersion;
                DeviceOs = deviceInfo.DeviceOs;
                DeviceId = deviceInfo.DeviceUuid;
                AppVersion = deviceInfo.ApplicationVersion;
            }
            else
            {
                throw new NotImplementedException();
            }
        }
    }
}
