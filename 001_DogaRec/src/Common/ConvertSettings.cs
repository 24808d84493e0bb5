/*
 * Loads the conversion quality settings from an XML file in the local application data folder into
 * Instance. Its string fields stay empty unless the file sets them.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace DogaRec.Common
{
    /// <summary>
    /// 変換品質の設定 (XMLファイル)。空の値は ffmpeg の既定のまま
    /// </summary>
    public class ConvertSettings
    {
        public static string PathSettingsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DogaRec", "ConvertSettings.xml");

        /// <summary>
        /// Starts with all fields empty, so callers can read it before loading or without loading.
        /// </summary>
        public Values Instance { get; private set; } = new Values();

        /// <summary>
        /// ファイルがなければ既定値のまま。読めないファイルは例外を投げる
        /// </summary>
        public void LoadFromXmlFile()
        {
            // A missing file leaves Instance as it is; it is not reset to the defaults.
            if (!File.Exists(PathSettingsFile))
            {
                return;
            }
            var serializer = new XmlSerializer(typeof(Values));
            using (var reader = new StreamReader(PathSettingsFile))
            {
                // If Deserialize throws, Instance keeps its previous value. Elements missing from
                // the file keep their empty defaults.
                Instance = (Values)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// The XML root element must be named ConvertSettings.
        /// </summary>
        [XmlRoot("ConvertSettings")]
        public class Values
        {
            public string VideoCrf { get; set; } = "";
            public string VideoPreset { get; set; } = "";
            public string MusicAr { get; set; } = "";
            public string MusicAb { get; set; } = "";
            public string MusicAc { get; set; } = "";
            public string RadioAr { get; set; } = "";
            public string RadioAb { get; set; } = "";
            public string RadioAc { get; set; } = "";
        }
    }
}
