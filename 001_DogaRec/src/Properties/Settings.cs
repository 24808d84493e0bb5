/*
 * Defines the user-scoped settings. Each property reads and writes its value by name through the
 * ApplicationSettingsBase indexer, and its attribute gives the default as text. All code shares
 * one instance through Default, wrapped by Synchronized so calls from several threads are
 * serialized. When the settings load, an empty temp folder or save folder is filled with a
 * computed path. These filled values stay in memory only and reach the settings file when Save is
 * called.
 */
using System;
using System.Configuration;
using System.IO;

namespace DogaRec.Properties
{
    /// <summary>
    /// ユーザー設定 (ApplicationSettingsBase: Default で読み書きし、Save() で保存する)
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Created once in the static initializer; Default always returns this same instance.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The indexer key must match the property name exactly; an unknown key makes the indexer
        /// throw SettingsPropertyNotFoundException at runtime.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int MusicCopyFormatIndex
        {
            // The indexer returns object, so the cast must fit the declared type. The default text
            // "1" is parsed into the int 1.
            get { return (int)this["MusicCopyFormatIndex"]; }
            set { this["MusicCopyFormatIndex"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int VideoCopyFormatIndex
        {
            get { return (int)this["VideoCopyFormatIndex"]; }
            set { this["VideoCopyFormatIndex"] = value; }
        }

        /// <summary>
        /// SoundVolume starts at 100; nothing here limits its range.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("100")]
        public int SoundVolume
        {
            get { return (int)this["SoundVolume"]; }
            set { this["SoundVolume"] = value; }
        }

        /// <summary>
        /// The key keeps the same spelling as the property, SavePlayaerDirectory. Changing one
        /// without the other breaks the lookup.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SavePlayaerDirectory
        {
            get { return (string)this["SavePlayaerDirectory"]; }
            set { this["SavePlayaerDirectory"] = value; }
        }

        /// <summary>
        /// The account fields default to empty text. Each setter stores whatever string it is
        /// given.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string nicoEmail
        {
            get { return (string)this["nicoEmail"]; }
            set { this["nicoEmail"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string nicoPass
        {
            get { return (string)this["nicoPass"]; }
            set { this["nicoPass"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string youtubeEmail
        {
            get { return (string)this["youtubeEmail"]; }
            set { this["youtubeEmail"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string youtubePass
        {
            get { return (string)this["youtubePass"]; }
            set { this["youtubePass"] = value; }
        }

        /// <summary>
        /// Empty by default; OnSettingsLoaded replaces an empty value with the system temp folder.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string TempDirectory
        {
            get { return (string)this["TempDirectory"]; }
            set { this["TempDirectory"] = value; }
        }

        /// <summary>
        /// Empty by default; OnSettingsLoaded replaces an empty value with a DogaRec folder under
        /// the user's videos folder.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string SaveDirectory
        {
            get { return (string)this["SaveDirectory"]; }
            set { this["SaveDirectory"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string VideoCopyDirectory
        {
            get { return (string)this["VideoCopyDirectory"]; }
            set { this["VideoCopyDirectory"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string VideoCopyFormat
        {
            get { return (string)this["VideoCopyFormat"]; }
            set { this["VideoCopyFormat"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MusicCopyDirectory
        {
            get { return (string)this["MusicCopyDirectory"]; }
            set { this["MusicCopyDirectory"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string MusicCopyFormat
        {
            get { return (string)this["MusicCopyFormat"]; }
            set { this["MusicCopyFormat"] = value; }
        }

        /// <summary>
        /// The four after-record switches start off, because the default text False parses to
        /// false.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool doVideoCopyAfterRecord
        {
            get { return (bool)this["doVideoCopyAfterRecord"]; }
            set { this["doVideoCopyAfterRecord"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool doVideoAddItunesAfterRecord
        {
            get { return (bool)this["doVideoAddItunesAfterRecord"]; }
            set { this["doVideoAddItunesAfterRecord"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool doMusicCopyAfterRecord
        {
            get { return (bool)this["doMusicCopyAfterRecord"]; }
            set { this["doMusicCopyAfterRecord"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool doMusicAddItunesAfterRecord
        {
            get { return (bool)this["doMusicAddItunesAfterRecord"]; }
            set { this["doMusicAddItunesAfterRecord"] = value; }
        }

        /// <summary>
        /// Colors are kept as text, and these defaults apply until other values are set.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("#FF57C8E1")]
        public string VideoColor
        {
            get { return (string)this["VideoColor"]; }
            set { this["VideoColor"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("#FFB6D433")]
        public string LibraryColor
        {
            get { return (string)this["LibraryColor"]; }
            set { this["LibraryColor"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("#FFF6A8C6")]
        public string InfoColor
        {
            get { return (string)this["InfoColor"]; }
            set { this["InfoColor"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("#FFA696C8")]
        public string SettingColor
        {
            get { return (string)this["SettingColor"]; }
            set { this["SettingColor"] = value; }
        }

        /// <summary>
        /// 保存先が未設定なら、一時フォルダとビデオフォルダの DogaRec を使う
        /// </summary>
        protected override void OnSettingsLoaded(object sender, SettingsLoadedEventArgs e)
        {
            // The base call runs first, so the loaded values are in place before they are checked.
            base.OnSettingsLoaded(sender, e);
            if (string.IsNullOrEmpty(TempDirectory))
            {
                // GetTempPath ends with a separator, which is trimmed. For example, C:\Temp\
                // becomes C:\Temp.
                TempDirectory = Path.GetTempPath().TrimEnd('\\', '/');
            }
            if (string.IsNullOrEmpty(SaveDirectory))
            {
                // Only the path is set; the folder is not created here.
                SaveDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "DogaRec");
            }
        }
    }
}
