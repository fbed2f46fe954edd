/*
 * CurvePreset stores one named curve preset: either a script with a control-point count and a
 * linear flag, or serialized curve block data. It saves itself and loads back as XML in the
 * application's presets folder. Save serializes the whole object with XmlSerializer to a file
 * named after PresetName. LoadFromXaml reads such a file back and gives null instead of throwing.
 * XmlSerializer relies on the public parameterless constructor and the public settable properties.
 */
using System.IO;

using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Serialization;
using HHTools.Utils;


namespace HHTools.Editors
{
    public class CurvePreset : DependencyObject
    {
        public string PresetName { get; set; }
        public string Script { get; set; }
        public string SavedBlockData { get; set; }
        public int NbControlPoints { get; set; }
        public bool IsLinear { get; set; }
        public bool IsGeneratedFromScript { get; set; }

        public void Save()
        {
            string ApplicationDirectory = AppSettings.ApplicationDirectory;

            // For PresetName "Soft" this gives
            // "<ApplicationDirectory>\Editor\WPF\CurveEditor\Presets\Soft.xml"; an existing file
            // with that name is overwritten.
            string path = Path.Combine(ApplicationDirectory, "Editor\\WPF\\CurveEditor\\Presets\\" + PresetName + ".xml");

            // Any failure while opening or writing the file is shown in a message box and not
            // rethrown, so callers cannot tell whether the save worked.
            try
            {
                System.IO.StreamWriter writer = new System.IO.StreamWriter(path);
                System.Xml.Serialization.XmlSerializer xms = new System.Xml.Serialization.XmlSerializer(this.GetType());
                xms.Serialize(writer, this);
                writer.Close();
            }
            catch
            {
                MessageBox.Show("Can't write " + '"' + path + '"', "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// XmlSerializer calls this constructor before it fills in the properties read from the
        /// file.
        /// </summary>
        public CurvePreset()
        {
            IsGeneratedFromScript = false;
            NbControlPoints = 0;
            IsLinear = false;
        }

        /// <summary>
        /// This overload does not chain to the parameterless one, but the flags and count end up
        /// with the same default values.
        /// </summary>
        public CurvePreset(string presetName)
        {
            PresetName = presetName;
        }

        public static CurvePreset LoadFromXaml(string path)
        {
            string ApplicationDirectory = AppSettings.ApplicationDirectory;
            if (System.IO.File.Exists(path))
            {
                try
                {

                    using (TextReader buildingReader = new StreamReader(path))
                    {
                        XmlSerializer buildingReaderObj = new XmlSerializer(typeof(CurvePreset));
                        // DTDs are rejected and no resolver is set, so the reader does not fetch
                        // external resources.
                        XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                        CurvePreset curvePreset;
                        using (XmlReader xmlReader = XmlReader.Create(buildingReader, settings))
                        {
                            curvePreset = buildingReaderObj.Deserialize(xmlReader) as CurvePreset;
                        }
                        buildingReader.Close();
                        return curvePreset;
                    }
                }
                catch
                {}
            }
            // Reached when the file does not exist or when reading or deserializing throws.
            return null; 
        }
    }
}
