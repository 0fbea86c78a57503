/*
 * Keeps one shared Settings object over the running executable's config file, opened when that
 * object is first built; ConsolePort parses its stored value on every read, and LastStartupTime is
 * saved at once.
 */
using System.Configuration;

namespace Torritix.Services.PHome.Setting
{
    public class Settings
    {
        private static Settings m_Instance;
        private readonly Configuration m_Configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

        public static Settings GetInstance()
        {
            if (m_Instance == null)
                m_Instance = new Settings();
            return m_Instance;
        }

        public int ConsolePort
        {
            // A missing key or a non-integer value throws here on read.
            get { return int.Parse(m_Configuration.AppSettings.Settings["ConsolePort"].Value); }
        }

        /// <summary>
        /// Saved to the settings file as soon as it is set.
        /// </summary>
        public string LastStartupTime
        {
            set
            {
                m_Configuration.AppSettings.Settings["LastStartupTime"].Value = value;
                m_Configuration.Save();
            }
        }
    }
}
