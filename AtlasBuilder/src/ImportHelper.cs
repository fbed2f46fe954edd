/*
 * Reads data back into the project. ImportHHCoordinateFile parses a text file of rectangle corners
 * for one image and records the replacement as a single undoable action. LoadAtlasProject reads an
 * XML project file and copies it into the ProjectInfos singleton.
 */
using FreeImageAPI;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace AtlasBuilder
{
    class ImportHelper
    {

        public static bool ImportHHCoordinateFile(ImageInfos father, string path)
        {
            List<EditableRect> newRecs = new List<EditableRect>();
            System.IO.StreamReader streamReader = new StreamReader(path, Encoding.ASCII);
            string line;
            // Reading stops at the end of the file or at the first empty line.
            while (string.IsNullOrEmpty(line = streamReader.ReadLine()) == false)
            {
                string[] infos = line.Split(new char[] { '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                // A line with fewer than four values, or with a value that is not a number, ends
                // the import with false, and none of the rectangles read so far are added.
                if (infos.Length < 4)
                    return false;
                float x, y;
                if (float.TryParse(infos[0], out x) == false)
                    return false;
                if (float.TryParse(infos[1], out y) == false)
                    return false;
                // The values are multiplied by the image size. For example, 0.25 on an image 200
                // wide gives x = 50.
                Vector2f topLeft = new Vector2f(x * father.Width, y * father.Height);
                if (float.TryParse(infos[2], out x) == false)
                    return false;
                if (float.TryParse(infos[3], out y) == false)
                    return false;
                Vector2f bottomRight = new Vector2f(x * father.Width, y * father.Height);
                newRecs.Add(new EditableRect(father, topLeft, bottomRight));
            }
            // The transaction wraps ActionLoadAtlas, which is given both the old and the new
            // rectangle lists, so the whole import becomes one undo step.
            SoftwareSettings.Instance.ActionManager.CreateAndRegisterGlobalTransactionSilent("Load Atlas", "Load Atlas", null);
            SoftwareSettings.Instance.ActionManager.RecordAction(new ActionLoadAtlas(father, father.SonsRectangles, newRecs));
            SoftwareSettings.Instance.ActionManager.EndLastTransactionSilent();
            return true;
        }

        public static void LoadAtlasProject(string path)
        {
            System.IO.StreamReader readWriter = new System.IO.StreamReader(path);

            XmlSerializer Deserializer = new XmlSerializer(typeof(ProjectInfos));
            try
            {
                ImageInfos.ProjectPath = path;
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // DTD processing is prohibited and no resolver is set, so a file containing a DTD
                // throws and ends in the catch block.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;
                XmlReader xmlReader = XmlReader.Create(readWriter, readerSettings);
                ProjectInfos background = Deserializer.Deserialize(xmlReader) as ProjectInfos;
                ImageInfos.ProjectPath = null;
                readWriter.Close();
                // The loaded data is copied into the existing singleton instead of replacing it.
                // The project is then marked as saved at this path.
                ProjectInfos.Instance.Fill(background);
                SoftwareSettings.Instance.ModifsSaved = true;
                SoftwareSettings.Instance.ProjectPath = path;
            }
            catch
            {
                MessageBox.Show("The project file you are trying to load might be corrupted", "Load error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
