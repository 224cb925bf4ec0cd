/*
 * Treats one blob container as a directory-like file store, supporting listing by name prefix,
 * reading, writing, local downloads and deletion. Clients are created on first use: with a
 * TokenCredential the container client targets StorageEndPoint, which is the base endpoint plus the
 * container name, and the service client the base endpoint; without one they use
 * StorageConnectionString. Changing ContainerName recomputes StorageEndPoint
 * and drops the cached container client, so the next access rebuilds it. The transfer methods
 * catch exceptions and report failure as false or null, while listing, writing and deletion let
 * exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Azure;
using Azure.Core;
using Azure.Storage;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs.Specialized;
using Azure.Storage.Sas;

namespace RalraTia.Core.Azure
{
    /// <summary>
    /// The purpose of this class is to organize a set of files in azure storage in a way to make it similar to a directory on a 
    /// local system
    /// </summary>
    public class BlobStorage : IFileStorage
    {
        /// <summary>
        /// The account-level endpoint, kept so the container name can be appended again whenever
        /// ContainerName changes. It is set only in the constructors.
        /// </summary>
        private readonly Uri _StorageEndPointBase;
        private string _containerName;
        private BlobServiceClient _client;
        private BlobContainerClient _container;
        public TokenCredential Token { get; set; }
        public bool CreateIfNotExists { get; set; } = true;
        /// <summary>
        /// _StorageEndPointBase is assigned before ContainerName so that the setter can build
        /// StorageEndPoint. Token is null when config.TokenCredential is not a TokenCredential, and
        /// in that case clients fall back to the connection string.
        /// </summary>
        public BlobStorage(IConfig config)
        {
            ConfigManager = config;
            StorageConnectionString = ConfigManager.UserConnectionString;
            Token = ConfigManager.TokenCredential as TokenCredential ;
            _StorageEndPointBase = StorageEndPoint= ConfigManager.UserBlobEndPoint;
            ContainerName = ConfigManager.ContainerName;
        }
        /// <summary>
        /// Leaves StorageConnectionString unset, so it relies on a TokenCredential from config
        /// unless that property is assigned afterwards.
        /// </summary>
        public BlobStorage(IConfig config, Uri StorageEndPoint)
        {
            ConfigManager= config;
            _StorageEndPointBase=this.StorageEndPoint = StorageEndPoint;
            Token = ConfigManager.TokenCredential as TokenCredential;
            ContainerName = ConfigManager.ContainerName;
        }
        /// <summary>
        /// ConfigManager stays null with this constructor.
        /// </summary>
        public BlobStorage(TokenCredential TokenCredential,Uri StorageEndPoint,string ContainerName)
        {
            _StorageEndPointBase = this.StorageEndPoint = StorageEndPoint;
            Token = TokenCredential;
            this.ContainerName = ContainerName;
        }
        public Uri StorageEndPoint { get; set; }
        public string ContainerName { get 
            { 
                return _containerName;  
            }
            set { 
                // The setter acts only on a real change, so assigning the same name keeps the
                // cached container client.
                if (_containerName != value)
                {
                    _containerName = value;
                    if (_StorageEndPointBase!=null)
                    {
                        try
                        {
                            var endpoint = _StorageEndPointBase.ToString() + _containerName;
                            StorageEndPoint = new Uri(endpoint);
                        }
                        catch
                        {
                            // If the combined string is not a valid URI, StorageEndPoint becomes
                            // null rather than keeping the old container's address.
                            StorageEndPoint = null;
                        }
                    }
                    // Clearing this makes the next Container access build a client for the new
                    // name. _client is not cleared.
                    _container = null;
                }
                
            } }
        internal BlobServiceClient Client
        {
            get
            {
                // Built once from whichever of Token or StorageConnectionString is present at
                // first access; later changes to either are not picked up.
                if (_client == null)
                {
                    if (Token == null)
                    {
                        _client = new BlobServiceClient(StorageConnectionString);
                    }
                    else
                    {
                        _client = new BlobServiceClient(_StorageEndPointBase, Token);
                    }
                }
                return _client;
            }
            set
            {
                if (_client != value)
                {
                    _client = value;
                }
            }
        }
        /// <summary>
        /// Provides the current list of containers this can access via the storage key
        /// </summary>
        public IEnumerable<string> GetContainerNames()
        {
            List<string> names = new List<string>();
            foreach (var item in Client.GetBlobContainers())
            {
                names.Add(item.Name);
            }
            return names;
        }
        public bool CreateContainer(string container)
        {
           // Returns true when the service returns the new container. The SDK throws if the
           // container already exists, and that exception is not caught here.
           return Client.CreateBlobContainer(container)?.Value!=null;
        }
        public string StorageConnectionString { get; set; }

        internal BlobContainerClient Container
        {
            get
            {
                // On the token path, StorageEndPoint already ends with the container name, so no
                // separate name is passed.
                if (_container == null)
                {
                    if (Token == null)
                    {
                        _container = new BlobContainerClient(StorageConnectionString, ContainerName);
                    }
                    else
                    {
                        _container = new BlobContainerClient(StorageEndPoint, Token);
                    }
                    // CreateIfNotExists is true by default, so the first access makes a service
                    // call that may create the container.
                    if (CreateIfNotExists)
                        _container.CreateIfNotExists();
                }
                return _container;
            }
            set
            {
                if (value != _container)
                    _container = value;
            }
        }

        public IConfig ConfigManager { get; }

        /// <summary>
        /// The filter is a name prefix, not a folder match: "data" matches both "data/a.csv" and
        /// "database.txt". Full blob names are returned, and all pages are read before returning.
        /// </summary>
        public IEnumerable<string> GetFileNames(string dir = null)
        {
            List<string> list = new List<string>();
            if (string.IsNullOrEmpty(dir))
            {
                var result = Container.GetBlobs();
                foreach (var item in result)
                {
                    list.Add(item.Name);
                }
            }
            else
            {
                var result = Container.GetBlobs(new GetBlobsOptions { Prefix = dir });
                foreach (var item in result)
                {
                    list.Add(item.Name);
                }
            }
            return list;
        }

        /// <summary>
        /// Same prefix rules as GetFileNames, but returns the BlobItem objects with their
        /// properties instead of only names.
        /// </summary>
        public IEnumerable<BlobItem> GetFiles(string dir = null)
        {
            List<BlobItem> list = new List<BlobItem>();
            if (string.IsNullOrEmpty(dir))
            {
                var result = Container.GetBlobs();
                foreach (var item in result)
                {
                    list.Add(item);
                }
            }
            else
            {
                var result = Container.GetBlobs(new GetBlobsOptions { Prefix = dir });
                foreach (var item in result)
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Reads page by page and returns the same items as GetFiles.
        /// </summary>
        public IEnumerable<BlobItem> ListBlobs(string dir = null)
        {
            List<BlobItem> list = new List<BlobItem>();
            if (string.IsNullOrEmpty(dir))
            {
                var result = Container.GetBlobs().AsPages();
                foreach (Page<BlobItem> blobPage in result)
                {
                    // Enumerate the blobs returned for each page.
                    list.AddRange(blobPage.Values) ;
                }
            }
            else
            {
                var result = Container.GetBlobs(new GetBlobsOptions { Prefix = dir });
                foreach (Page<BlobItem> blobPage in result.AsPages())
                {
                    // Enumerate the blobs returned for each page.
                    list.AddRange(blobPage.Values);
                }
            }
            return list;

        }

        /// <summary>
        /// Delete a file if it exists
        /// </summary>
        public bool DeleteFile(string filename)
        {
            var client = Container.GetBlobClient(filename);
            return client.DeleteIfExists();
        }
        public bool DeleteContainer()
        {
            // When CreateIfNotExists is true and no container client exists yet, this access can
            // create the container just before deleting it.
            return Container.DeleteIfExists();
        }
        /// <summary>
        /// This clears the Directory by deleteing all the files
        /// </summary>
        public void ClearDirectoryContents(string DirName)
        {
            // Uses the same prefix matching, so same-prefix blobs outside the intended folder are
            // also deleted. An exception stops the loop and leaves the earlier deletions in place.
            var files = GetFileNames(DirName);
            foreach (var file in files)
            {
                Container.DeleteBlobIfExists(file);
            }
        }
        /// <summary>
        /// Uploads stream.BaseStream from its current position. Text still buffered in the
        /// StreamWriter is not in BaseStream until it is flushed. With overwrite false, an existing
        /// blob causes an exception that is not caught here.
        /// </summary>
        public bool WriteFile(string filename, StreamWriter stream, bool overwrite = false)
        {
            var client = Container.GetBlobClient(filename);
            client.Upload(stream.BaseStream, overwrite);
            return true;
        }


        public bool FileExists(string filename)
        {
            var client = Container.GetBlobClient(filename);
            return client.Exists();

        }

        /// <summary>
        /// Returns a reader over the downloaded content for the caller to dispose. It returns null
        /// on any failure, including a missing blob.
        /// </summary>
        public StreamReader GetFile(string filename)
        {
            try
            {
                var client = Container.GetBlobClient(filename);
                var result = client.Download();
                return new StreamReader(result.Value.Content);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// This will download the file locally into the target sub
        /// </summary>
        public bool DownloadFile(string sourceName, string targetFile, bool overwrite = false)
        {
            bool result = true;
            try
            {
                VerifyTargetDir(targetFile);
                if (!overwrite)
                    if (File.Exists(targetFile))
                    {
                        return false;
                    }

                var blockBlob = Container.GetBlobClient(sourceName);
                blockBlob.DownloadTo(targetFile);
            }
            catch (Exception ex)
            {

                result = false;
            }
            return result;
        }

        /// <summary>
        /// This will download the files locally into the target directory
        /// </summary>
        public bool DownloadFiles(string sourceDir, string targetDir, bool overwrite = false)
        {
            bool result = true;
            try
            {
                char sep = '/';
                var list = GetFiles(sourceDir);
                Directory.CreateDirectory(targetDir);
                foreach (var item in list)
                {
                    string filename = item.Name.Split(sep).Last();
                    string targetFile = Path.Combine(targetDir, filename);
                    if (!overwrite)
                        if (File.Exists(targetFile))
                            continue;
                    var blockBlob = Container.GetBlobClient(item.Name);
                    blockBlob.DownloadTo(targetFile);
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Async form of DownloadFile with the same rules: false when the target exists and
        /// overwrite is false, or on any exception.
        /// </summary>
        public async Task<bool> DownloadFileAsync(string sourceName, string targetFile, bool overwrite = false)
        {
            bool result = true;
            try
            {
                VerifyTargetDir(targetFile);
                if (!overwrite)
                    if (File.Exists(targetFile))
                    {
                        result = false;
                        return result;
                    }

                var blob = Container.GetBlobClient(sourceName);
                await blob.DownloadToAsync(targetFile);
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// sourceFilePath is a local path. With overwrite false, an existing blob makes the upload
        /// throw, which is caught and reported as false with a console message.
        /// </summary>
        public bool UploadFile(string targetFileName, string sourceFilePath, bool overwrite = false)
        {
            bool result = true;
            try
            {
                
                BlobClient blob = Container.GetBlobClient(targetFileName);
                
                blob.Upload(sourceFilePath, overwrite);

            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Uploads from the stream's current position, with the same overwrite and false-on-error
        /// behavior as UploadFile.
        /// </summary>
        public bool UploadStream(string targetFileName, Stream stream, bool overwrite = false)
        {
            bool result = true;
            try
            {

                BlobClient blob = Container.GetBlobClient(targetFileName);

                blob.Upload(stream, overwrite);


            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                result = false;
            }
            return result;
        }
        /// <summary>
        /// Takes the parent folder of the given path and creates it, together with any missing
        /// ancestors. A plain file name has no parent folder and is written to the current folder.
        /// </summary>
        private void VerifyTargetDir(string targetFile)
        {
            string dir = Path.GetDirectoryName(targetFile);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }
    }

}
