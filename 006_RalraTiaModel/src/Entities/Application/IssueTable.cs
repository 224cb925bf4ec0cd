/*
 * Gives typed access to the "Issues" table, forwarding each call to an inner AzureTable bound to
 * the "RalraTia.Model.IssueRecord" partition.
 */
using Azure;
using Azure.Core;
using Azure.Data.Tables;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace RalraTia.Model.Entities.Application
{
    public class IssueTable : IAzureTable<IssueRecord>
    {
        private readonly AzureTable<IssueRecord> baseTable;

        public IssueTable(string connectionString)
        {
            // Because the partition comes from IssueRecord's default, GetRecord takes the run ID
            // as its row key.
            this.baseTable = new AzureTable<IssueRecord>("Issues", new IssueRecord().PartitionKey, connectionString);
        }

        public IssueTable(Uri uri, TokenCredential tokenCredential)
        {
            this.baseTable = new AzureTable<IssueRecord>("Issues", new IssueRecord().PartitionKey, uri, tokenCredential);
        }

        public IssueRecord GetRecord(string rowKey)  => this.baseTable.GetRecord(rowKey);
        public Pageable<IssueRecord> Query(Expression<Func<IssueRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null) => this.baseTable.Query(filter, maxPerPage, select);
        public bool Add(IssueRecord record) => this.baseTable.Add(record);
        public bool Upsert(IssueRecord record) => this.baseTable.Upsert(record);
        public bool Delete(IssueRecord record) => this.baseTable.Delete(record);
        public bool Delete(string rowKey) => this.baseTable.Delete(rowKey);
        /// <summary>
        /// Deleting the table removes every issue row; later calls on this instance do not recreate
        /// it, because the inner table's create check has already run.
        /// </summary>
        public bool DeleteTable() => this.baseTable.DeleteTable();
    }
}
