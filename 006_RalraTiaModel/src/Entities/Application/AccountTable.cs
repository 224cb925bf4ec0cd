/*
 * Exposes the "Accounts" table as a typed store of AccountRecord rows, handing every read, query,
 * write and delete to one inner AzureTable.
 */
using Azure;
using Azure.Core;
using Azure.Data.Tables;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace RalraTia.Model.Entities.Application
{
    /// <summary>
    /// Contains the account presets for concurrency limits
    /// </summary>
    public class AccountTable : IAzureTable<AccountRecord>
    {
        private readonly AzureTable<AccountRecord> baseTable;

        public AccountTable(string connectionString)
        {
            // The partition key is read from a new AccountRecord, so this table and the rows it
            // stores share "RalraTia.Model.AccountRecord"; lookups by row key, which is the
            // account ID, only search that partition.
            this.baseTable = new AzureTable<AccountRecord>("Accounts", new AccountRecord().PartitionKey, connectionString);
        }

        public AccountTable(Uri uri, TokenCredential tokenCredential)
        {
            // Same table and partition, but the client signs in with the credential against the
            // endpoint instead of using a connection string.
            this.baseTable = new AzureTable<AccountRecord>("Accounts", new AccountRecord().PartitionKey, uri, tokenCredential);
        }

        public AccountRecord GetRecord(string rowKey)  => this.baseTable.GetRecord(rowKey);
        public Pageable<AccountRecord> Query(Expression<Func<AccountRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null) => this.baseTable.Query(filter, maxPerPage, select);
        public bool Add(AccountRecord record) => this.baseTable.Add(record);
        public bool Upsert(AccountRecord record) => this.baseTable.Upsert(record);
        public bool Delete(AccountRecord record) => this.baseTable.Delete(record);
        public bool Delete(string rowKey) => this.baseTable.Delete(rowKey);
        public bool DeleteTable() => this.baseTable.DeleteTable();
    }
}
