/*
 * Uploads one local file to the blob container named by ContainerName, using ConnectionString. The
 * container is created if it does not exist, and a blob with the same name is overwritten. The
 * blob name is the file name alone, placed under Dir when Dir is set.
 */
using System;
using System.IO;
using Azure.Storage.Blobs;

namespace RalraTia.Core.Azure
{
    public class AzureBlobUploader
    {

        public string ConnectionString { get; set; } = "DefaultEndpointsProtocol=https;AccountName=<storage-account-name>;AccountKey=<storage-account-key>;EndpointSuffix=core.windows.net";
        public string ContainerName { get; set; }


        public string Dir { get; set; } = string.Empty;
        public void UploadFile(string fileName)
        {
            // Both checks run before any network call, so bad input fails without touching
            // storage.
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(string.Format("The file {0} was not found on local system.", fileName));
            }
            if (string.IsNullOrEmpty(ContainerName))
            {
                throw new Exception("ContainerName cannot be empty");
            }

            BlobContainerClient client = new BlobContainerClient(this.ConnectionString, ContainerName);
            client.CreateIfNotExists();
            
            string blobName;
            if (string.IsNullOrEmpty(Dir))
                blobName = Path.GetFileName(fileName);
            else
                blobName = Dir + "/" + Path.GetFileName(fileName);

            var blobClient = client.GetBlobClient(blobName);
            // The second argument is true, so an existing blob is replaced rather than causing an
            // error.
            blobClient.Upload(fileName, true);
        }
    }
}
