// Stand-in for Java.IO.File: creating an empty file and asking whether it can be written.
using System.IO;

namespace Java.IO
{
    public partial class File
    {
        /// <summary>Creates the file when it does not exist; false when it already did.</summary>
        public bool CreateNewFile()
        {
            if (System.IO.File.Exists(Path))
                return false;
            using (new FileStream(Path, FileMode.CreateNew, FileAccess.Write))
            {
            }
            return true;
        }

        public bool CanWrite()
        {
            if (!System.IO.File.Exists(Path))
                return false;
            try
            {
                using (new FileStream(Path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (System.UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
