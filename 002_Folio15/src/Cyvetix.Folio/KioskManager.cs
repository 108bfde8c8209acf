/*
 * Stores kiosk-mode settings in persistent Settings and announces changes through
 * AppManager.Events.
 */
using Android.App;
using Cymetra;
using Cymetra.UI;
using Cymetra.And;

namespace Cyvetix.Folio
{
    public static class KioskManager
    {
        public static void Init()
        {
        }

        /// <summary>
        /// Returns a flag indicating whether or not the device is currently in Kiosk Mode.
        /// </summary>
        public static bool InKioskMode
        {
            get 
            {
                // Defaults to false when never set; setting it notifies listeners through
                // KioskModeChanged.
                return Settings.GetBool("InKioskMode", false);
            }
            set 
            {
                Settings.SetBool("InKioskMode", value);
                AppManager.Events.FireKioskModeChanged();
            }
        }

        public static int ScreensaverTimeout
        {
            get 
			{
                // Defaults to 30; changing it also raises KioskModeChanged.
                return Settings.GetInt("KioskTimeout", 30);
            }
            set
            {
                Settings.SetInt("KioskTimeout", value);
                AppManager.Events.FireKioskModeChanged();
            }
        }

        public static int ScreensaverSpeed
        {
            get
            {
                // Defaults to 20; unlike the other setters, changing it raises no event.
                return Settings.GetInt("KioskSpeed", 20);
            }
            set
            {
                Settings.SetInt("KioskSpeed", value);
            }
        }

        public static bool DoesSupportOrientation(Orientation orientation)
        {
            // Every orientation is reported as supported.
            return true;
        }

    }
}
