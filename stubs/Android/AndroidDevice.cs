// Stand-in for an Android device: whoever plays the device sets its state here, and reads what
// it shows and what the app hands to the platform and plugins, in order.
using System;
using System.Collections.Generic;

namespace Android
{
    public static class AndroidDevice
    {
        public static int ApiLevel { get; set; } = 29;

        public static bool IsTablet { get; set; }

        public static bool HasGooglePlayServices { get; set; } = true;

        public static bool MapStarts { get; set; } = true;

        /// <summary>
        /// Each line is also written to the console when this is set.
        /// </summary>
        public static bool PrintsShown { get; set; }

        public static List<string> Shown { get; } = new List<string>();

        public static void Show(string line)
        {
            Shown.Add(line);
            if (PrintsShown)
            {
                Console.WriteLine(line);
            }
        }
    }
}
