using Azure;
using Azure.Core;
using System;
using System.Collections.Generic;

namespace RalraTia.Model.Entities.Application
{
    /// <summary>
    /// Table storage for a list of files to be updated and added to an Azure File Location
    /// </summary>
    public class TemplateFileTable : IAzureTable<TemplateFileRecord>
    {
        readonly AzureTable<TemplateFileRecord> baseTable;

        /// <summary>
        /// Initializes TemplateFileTable with separately defined connection string
        /// </summary>

        public TemplateFileTable(string connectionString)
        {
            this.baseTable = new($"TemplateFiles", new TemplateFileRecord().PartitionKey, connectionString);
        }

        /// <summary>
        /// Initializes table storage with separately defined uri and token credential
        /// </summary>
        public TemplateFileTable(Uri uri, TokenCredential tokenCredential)
        {
            this.baseTable = new($"TemplateFiles", new TemplateFileRecord().PartitionKey, uri, tokenCredential);
        }

        public TemplateFileRecord GetRecord(string rowKey) => baseTable.GetRecord(rowKey);

        public Pageable<TemplateFileRecord> Query(System.Linq.Expressions.Expression<Func<TemplateFileRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null)
            => baseTable.Query(filter, maxPerPage, select);

        public bool Add(TemplateFileRecord record) => baseTable.Add(record);

        public bool Upsert(TemplateFileRecord record) => baseTable.Upsert(record);

        public bool Delete(TemplateFileRecord record) => baseTable.Delete(record);

        public bool Delete(string rowKey) => baseTable.Delete(rowKey);

        public bool DeleteTable() => baseTable.DeleteTable();
    }
}
