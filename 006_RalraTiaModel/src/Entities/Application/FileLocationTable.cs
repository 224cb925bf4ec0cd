/*
 * Gives typed access to the "FileLocations" table through an inner AzureTable that does the work
 * of each call.
 */
using Azure;
using Azure.Core;
using Azure.Data.Tables;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace RalraTia.Model.Entities.Application
{
    public class FileLocationTable : IAzureTable<FileLocationRecord>
    {
        private readonly AzureTable<FileLocationRecord> baseTable;

        public FileLocationTable(string connectionString)
        {
            // Building a FileLocationRecord only to read its partition key also makes a throwaway
            // GUID row key; the partition used is "RalraTia.Model.FileLocationRecord".
            this.baseTable = new AzureTable<FileLocationRecord>("FileLocations", new FileLocationRecord().PartitionKey, connectionString);
        }

        public FileLocationTable(Uri uri, TokenCredential tokenCredential)
        {
            this.baseTable = new AzureTable<FileLocationRecord>("FileLocations", new FileLocationRecord().PartitionKey, uri, tokenCredential);
        }

        /// <summary>
        /// The row key is the GUID assigned when the record was created, so callers must keep it in
        /// order to fetch or delete that record.
        /// </summary>
        public FileLocationRecord GetRecord(string rowKey) => this.baseTable.GetRecord(rowKey);
        public Pageable<FileLocationRecord> Query(Expression<Func<FileLocationRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null) => this.baseTable.Query(filter, maxPerPage, select);
        public bool Add(FileLocationRecord record) => this.baseTable.Add(record);
        public bool Upsert(FileLocationRecord record) => this.baseTable.Upsert(record);
        public bool Delete(FileLocationRecord record) => this.baseTable.Delete(record);
        public bool Delete(string rowKey) => this.baseTable.Delete(rowKey);
        public bool DeleteTable() => this.baseTable.DeleteTable();
    }
}
