using Azure;
using Azure.Core;
using System;
using System.Collections.Generic;

namespace RalraTia.Model.Entities.Account
{
    /// <summary>
    /// Table storage for your project - each row is a project and tracks the project overall status
    /// </summary>
    public class ProjectTable : IAzureTable<ProjectRecord>
    {
        readonly AzureTable<ProjectRecord> baseTable;

        /// <summary>
        /// Initializes ProjectTable with separately defined connection string
        /// </summary>

        public ProjectTable(string connectionString)
        {
            this.baseTable = new($"Projects", new ProjectRecord().PartitionKey, connectionString);
        }

        /// <summary>
        /// Initializes table storage with separately defined uri and token credential
        /// </summary>
        public ProjectTable(Uri uri, TokenCredential tokenCredential)
        {
            this.baseTable = new($"Projects", new ProjectRecord().PartitionKey, uri, tokenCredential);
        }

        public ProjectRecord GetRecord(string rowKey) => baseTable.GetRecord(rowKey);

        public Pageable<ProjectRecord> Query(System.Linq.Expressions.Expression<Func<ProjectRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null)
            => baseTable.Query(filter, maxPerPage, select);

        public bool Add(ProjectRecord record) => baseTable.Add(record);

        public bool Upsert(ProjectRecord record) => baseTable.Upsert(record);

        public bool Delete(ProjectRecord record) => baseTable.Delete(record);

        public bool Delete(string rowKey) => baseTable.Delete(rowKey);

        public bool DeleteTable() => baseTable.DeleteTable();
    }
}
