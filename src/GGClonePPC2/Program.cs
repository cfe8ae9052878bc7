/*
 * Holds application-wide constants and the loaded settings, and starts the user interface by
 * running FormMain.
 */
using System.Runtime.InteropServices;
using System.Reflection;
using System;
using System.Windows.Forms;
using System.IO;
namespace GGClonePPC2
{
    static class Program
    {
        public const string APP_NAME = "GGClone for PocketPC 2007";
        /// <summary>
        /// Version string read from the running assembly's metadata.
        /// </summary>
        public static readonly string APP_VER = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        /// <summary>
        /// Directory of the executable with a trailing separator, so file names can be appended
        /// directly.
        /// </summary>
        public static readonly string APP_PATH = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar;
        /// <summary>
        /// Loaded during the type's static initialization, once per process, and shared through
        /// Config.
        /// </summary>
        private static AppSettings config = AppSettings.LoadConfig();

        /// <summary>
        /// Windows CE power-management call exported by coredll.dll.
        /// </summary>
        [DllImport("coredll.dll")]
        public static extern IntPtr SetPowerRequirement(String pvDevice,
           Int32 CEDEVICE_POWER_STATE,
           Int32 DeviceFlags,
           IntPtr pvSystemState,
           Int32 StateFlags);

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [MTAThread]
        static void Main()
        {
            Application.Run(new FormMain());
        }

        public static AppSettings Config
        {
            get { return config; }
        }
    }
}
