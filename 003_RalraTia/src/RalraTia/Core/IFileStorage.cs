using System.Collections.Generic;
using System.IO;

namespace RalraTia.Core
{
    public interface IFileStorage
    {
        IConfig ConfigManager { get; }

        IEnumerable<string> GetFileNames(string dir);

        StreamReader GetFile(string filename);

        /// <summary>
        /// Downloads from Azure Blob to local file.
        /// </summary>
        /// <returns>true if successful</returns>
        bool DownloadFile(string sourceName, string targetFile, bool overwrite = false);

        /// <summary>
        /// Insert or update a storage blob with the stream content
        /// </summary>
        /// <returns>true if successful</returns>
        bool WriteFile(string filename, StreamWriter stream, bool overwrite = false);

        /// <summary>
        /// Upload file to storage
        /// </summary>
        bool UploadFile(string targetFileName, string sourceFilePath, bool overwrite = false);
    }
}
