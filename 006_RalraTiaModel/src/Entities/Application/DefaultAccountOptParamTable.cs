/*
 * Gives typed access to the "DefaultAccountOptParams" table, forwarding every call to an inner
 * AzureTable bound to the "RalraTia.Model.OptParameter" partition.
 */
using Azure;
using Azure.Core;
using Azure.Data.Tables;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace RalraTia.Model.Entities.Application
{
    public class DefaultAccountOptParamTable : IAzureTable<DefaultAccountOptParamRecord>
    {
        private readonly AzureTable<DefaultAccountOptParamRecord> baseTable;

        public DefaultAccountOptParamTable(string connectionString)
        {
            // Row keys passed to GetRecord or Delete(string) must use the record's "Level_Name"
            // form, because lookups pair them with this one partition.
            this.baseTable = new AzureTable<DefaultAccountOptParamRecord>("DefaultAccountOptParams", new DefaultAccountOptParamRecord().PartitionKey, connectionString);
        }

        public DefaultAccountOptParamTable(Uri uri, TokenCredential tokenCredential)
        {
            // Same table and partition, reached through an endpoint and a token credential; the
            // service is not contacted until the first operation.
            this.baseTable = new AzureTable<DefaultAccountOptParamRecord>("DefaultAccountOptParams", new DefaultAccountOptParamRecord().PartitionKey, uri, tokenCredential);
        }

        public DefaultAccountOptParamRecord GetRecord(string rowKey)  => this.baseTable.GetRecord(rowKey);
        public Pageable<DefaultAccountOptParamRecord> Query(Expression<Func<DefaultAccountOptParamRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null) => this.baseTable.Query(filter, maxPerPage, select);
        public bool Add(DefaultAccountOptParamRecord record) => this.baseTable.Add(record);
        public bool Upsert(DefaultAccountOptParamRecord record) => this.baseTable.Upsert(record);
        public bool Delete(DefaultAccountOptParamRecord record) => this.baseTable.Delete(record);
        public bool Delete(string rowKey) => this.baseTable.Delete(rowKey);
        public bool DeleteTable() => this.baseTable.DeleteTable();
    }
}
