using System.Data;
using System.IO;

namespace MessageObject.Bizlogic
{
    public class FileOpi
    {
        /// <summary>
        /// Creates the folder when it is missing; with clear, empties it first.
        /// </summary>
        public static void CreateDir(string path, bool clear)
        {
            if (clear && Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// The DataSet as XML with its schema, so the receiver can read it back with ReadXml.
        /// </summary>
        public static string ConvertDataSetToXML(DataSet ds)
        {
            using (StringWriter writer = new StringWriter())
            {
                ds.WriteXml(writer, XmlWriteMode.WriteSchema);
                return writer.ToString();
            }
        }
    }
}
