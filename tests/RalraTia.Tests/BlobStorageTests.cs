/*
 * Tests BlobStorage against the account from Storage.ConnectionString, using a container named by
 * Storage.UniqueName for each storage built by NewStorage. The tests cover uploading files and
 * streams, listing blobs under a folder prefix, reading and downloading single blobs and whole
 * folders, and clearing a folder. They also check the overwrite rules for both upload and
 * download. The last two tests build token-based instances and check which URIs the client and the
 * endpoint address.
 */
using System;
using System.IO;
using System.Linq;
using Azure.Identity;
using RalraTia.Core;
using RalraTia.Core.Azure;
using Xunit;

namespace RalraTia.Tests
{
    public class BlobStorageTests
    {
        static BlobStorage NewStorage() =>
            new BlobStorage(new Config { UserConnectionString = Storage.ConnectionString, ContainerName = Storage.UniqueName("c") });

        static string TempFile(string text)
        {
            // File.WriteAllText does not create missing folders, so the folder is made before the
            // file is written.
            var path = Path.Combine(Path.GetTempPath(), Storage.UniqueName("blob"), "f.csv");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void UploadsListsDownloadsAndClearsADirectory()
        {
            var storage = NewStorage();
            Assert.True(storage.UploadFile("DBIn/a.csv", TempFile("a,b"), true));
            Assert.True(storage.UploadStream("DBIn/b.csv", new MemoryStream(new byte[] { 49 })));
            Assert.True(storage.UploadFile("xls/t.xlsm", TempFile("x")));

            // A folder query returns full blob names, prefix included, and leaves out blobs in
            // other folders. The names are sorted so the assertion does not depend on listing
            // order.
            Assert.Equal(new[] { "DBIn/a.csv", "DBIn/b.csv" }, storage.GetFileNames("DBIn").OrderBy(n => n));
            using (var reader = storage.GetFile("DBIn/a.csv"))
                Assert.Equal("a,b", reader.ReadToEnd());
            var target = Path.Combine(Path.GetTempPath(), Storage.UniqueName("dl"), "sub", "a.csv");
            // Nothing creates the target's folders beforehand, so DownloadFile has to create them
            // itself.
            Assert.True(storage.DownloadFile("DBIn/a.csv", target));
            Assert.Equal("a,b", File.ReadAllText(target));
            var folder = Path.Combine(Path.GetTempPath(), Storage.UniqueName("dl"), "DBIn");
            // Each blob in the folder is written under the local folder by its file name, as a.csv
            // shows.
            Assert.True(storage.DownloadFiles("DBIn", folder));
            Assert.Equal("a,b", File.ReadAllText(Path.Combine(folder, "a.csv")));

            storage.ClearDirectoryContents("DBIn");
            // With no argument, GetFileNames lists the whole container. Only the blob outside DBIn
            // is left after the clear.
            Assert.Equal(new[] { "xls/t.xlsm" }, storage.GetFileNames());
        }

        [Fact]
        public void WithoutOverwriteExistingFilesAreKeptAndFalseIsReturned()
        {
            var storage = NewStorage();
            Assert.True(storage.UploadFile("x.csv", TempFile("first")));
            // Without the overwrite flag, an existing blob is kept and false is returned. The
            // later download still yields the first upload's text.
            Assert.False(storage.UploadFile("x.csv", TempFile("second")));

            var local = TempFile("local");
            // Download follows the same rule: the existing local file keeps its text unless true
            // is passed, as in the next call.
            Assert.False(storage.DownloadFile("x.csv", local));
            Assert.Equal("local", File.ReadAllText(local));
            Assert.True(storage.DownloadFile("x.csv", local, true));
            Assert.Equal("first", File.ReadAllText(local));

            Assert.False(storage.FileExists("missing.csv"));
            // A missing blob gives null from GetFile instead of throwing.
            Assert.Null(storage.GetFile("missing.csv"));
        }

        [Fact]
        public void DownloadFileToAPlainFileNameWritesItInTheCurrentFolder()
        {
            var storage = NewStorage();
            Assert.True(storage.UploadFile("x.csv", TempFile("first")));
            var name = Storage.UniqueName("dl") + ".csv";
            try
            {
                // The target is a bare file name with no folder part, so it resolves against the
                // current directory. The finally block deletes it there.
                Assert.True(storage.DownloadFile("x.csv", name));
                Assert.Equal("first", File.ReadAllText(name));
            }
            finally { File.Delete(name); }
        }

        [Fact]
        public void WithATokenTheServiceClientAddressesTheAccountNotTheContainer()
        {
            var account = new Uri("https://ann.blob.core.windows.net/");
            var storage = new BlobStorage(new ClientSecretCredential("tenant", "client", "secret"), account, "c1");
            // The service client's Uri is the account address with no container path, even though
            // a container name was given.
            Assert.Equal(account, storage.Client.Uri);
        }

        [Fact]
        public void WithATokenStorageFollowsTheUserTheConfigNowNames()
        {
            var config = new Config { TokenCredential = new ClientSecretCredential("tenant", "client", "secret"), UserContainerName = "ann", ContainerName = "c1" };
            // The endpoint combines UserContainerName as the account host with ContainerName as
            // the path. A new BlobStorage built after UserContainerName changes picks up the new
            // account.
            Assert.Equal(new Uri("https://ann.blob.core.windows.net/c1"), new BlobStorage(config).StorageEndPoint);
            config.UserContainerName = "bob";
            Assert.Equal(new Uri("https://bob.blob.core.windows.net/c1"), new BlobStorage(config).StorageEndPoint);
        }
    }
}
