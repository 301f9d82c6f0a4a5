/*
 * Describes one file to send in a form post: its field name, content type, and either a path or a
 * stream.
 */
using System.IO;

namespace ZalvaTro.WebServicesClient
{
    public class FormFile
    {
        public string Name { get;  set; }

        public string ContentType { get; set; }

        public string FilePath { get; set; }

        public Stream Stream { get; set; }

        public FormFile()
        {
        }
    }
}
