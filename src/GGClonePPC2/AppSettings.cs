/*
 * Keeps the program's settings and contact list in one XML file via XmlSerializer: LoadConfig
 * returns defaults when the file is absent, and SaveConfig rewrites it.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace GGClonePPC2 {
    /// <summary>
    /// Program's settings and contacts, kept as XML in the program's folder.
    /// </summary>
    public class AppSettings {
        public enum SoundNotifyEnum {
            snNever,
            snNewTalk,
            snEveryMessage
        }

        public int Login;
        public string Password = "";
        public bool KeepStatus = false;
        public bool ForceOpenConnection = false;
        public SoundNotifyEnum SoundNotify = SoundNotifyEnum.snNewTalk;
        public ContactList ContactList = new ContactList();

        private static string ConfigFile {
            get { return Program.APP_PATH + "GGClonePPC2.xml"; }
        }

        public static AppSettings LoadConfig() {
            if (!File.Exists(ConfigFile)) {
                return new AppSettings();
            }
            using (FileStream fs = File.OpenRead(ConfigFile)) {
                // Elements missing from the XML keep the values set by the field initializers.
                return (AppSettings) new XmlSerializer(typeof(AppSettings)).Deserialize(fs);
            }
        }

        public void SaveConfig() {
            // File.Create truncates an existing file, so each save replaces it whole.
            using (FileStream fs = File.Create(ConfigFile)) {
                new XmlSerializer(typeof(AppSettings)).Serialize(fs, this);
            }
        }

        public bool IsValidConfig() {
            // Login defaults to 0, so fresh defaults fail this check until credentials are set.
            return Login > 0 && Password != "";
        }
    }
}
