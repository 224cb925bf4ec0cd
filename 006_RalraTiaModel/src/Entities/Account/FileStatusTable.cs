/*
 * Wraps a generic AzureTable of FileStatusRecord bound to the "Files" table and passes each read,
 * query, write and delete on to it. The inner table comes from a connection string or from an
 * endpoint plus token credential. These are given at construction or later through properties that
 * rebuild the table when their value changes. A shared instance is also reachable through Current,
 * which starts unconfigured, so a caller must assign its connection details before using any data
 * method.
 */
using Azure;
using Azure.Core;
using System;
using System.Collections.Generic;

namespace RalraTia.Model.Entities.Account
{
    public class FileStatusTable() : IAzureTable<FileStatusRecord>
    {
        AzureTable<FileStatusRecord> baseTable;
        string connectionString ;
        Uri uri;
        TokenCredential tokenCredential;

        public FileStatusTable(string connectionString) : this()
        {
            this.connectionString = connectionString;
            this.baseTable = new($"Files", new FileStatusRecord().PartitionKey,  connectionString);
        }
        public FileStatusTable(Uri uri, TokenCredential tokenCredential) : this()
        {
            this.uri = uri;
            this.tokenCredential = tokenCredential;
            this.baseTable = new($"Files", new FileStatusRecord().PartitionKey, uri, tokenCredential);
        }

        /// <summary>
        /// Backing field for Current; stays null until Current is first read.
        /// </summary>
        static FileStatusTable _current;

        public static FileStatusTable Current
        {
            get
            {
                // Lazily creates one parameterless instance; later reads return the same object,
                // so connection details assigned through Current are seen by every caller that
                // uses it.
                if (_current == null)
                {
                    _current = new FileStatusTable();
                }
                return _current;
            }
        }

        public string TableConnectionString
        {
            get { return connectionString; }
            set
            {
                // Null, empty and unchanged strings leave the existing inner table in place.
                if (!string.IsNullOrEmpty(value) && connectionString != value)
                {
                    connectionString = value;
                    baseTable = new($"Files", new FileStatusRecord().PartitionKey,  connectionString);
                }
            }
        }

        public Uri URIEndPoint
        {
            get { return uri; }
            set
            {
                if (value != null && uri != value)
                {
                    uri = value;
                    // The rebuild waits until the credential is also set; assigning endpoint and
                    // credential in either order ends with a usable table after the second
                    // assignment.
                    if (tokenCredential != null)
                    {
                        baseTable = new($"Files", new FileStatusRecord().PartitionKey, uri, tokenCredential);
                    }
                }
            }
        }

        public TokenCredential TokenCredential
        {
            get { return tokenCredential; }
            set
            {
                if (value != null && tokenCredential != value)
                {
                    tokenCredential = value;
                    if (uri != null)
                    {
                        baseTable = new($"Files", new FileStatusRecord().PartitionKey, uri, tokenCredential);
                    }
                }
            }
        }

        public FileStatusRecord GetRecord(string rowKey) => baseTable.GetRecord(rowKey); 

        public Pageable<FileStatusRecord> Query(System.Linq.Expressions.Expression<Func<FileStatusRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null)
            => baseTable.Query(filter, maxPerPage, select);

        public bool Add(FileStatusRecord record) => baseTable.Add(record);

        public bool Upsert(FileStatusRecord record) => baseTable.Upsert(record);

        public bool Delete(FileStatusRecord record) => baseTable.Delete(record);

        public bool Delete(string rowKey) => baseTable.Delete(rowKey);

        public bool DeleteTable() => baseTable.DeleteTable();
    }
}
