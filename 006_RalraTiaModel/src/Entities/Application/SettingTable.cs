/*
 * Binds a generic AzureTable of SettingRecord to the "Settings" table, with the partition key read
 * from a new SettingRecord, and passes every read, query, write and delete straight through. The
 * readonly inner table is fixed by whichever constructor runs, from a connection string or from an
 * endpoint plus token credential. Unlike the status tables, it offers no later reconfiguration.
 */
using Azure;
using RalraTia.Model.Entities.Application;
using System;
using System.Collections.Generic;

namespace RalraTia.Model.Entities.Application
{
    public class SettingTable : IAzureTable<SettingRecord>
    {
        readonly AzureTable<SettingRecord> baseTable;

        public SettingTable(string connectionString)
        {
            this.baseTable = new($"Settings", new SettingRecord().PartitionKey,  connectionString);
        }
        public SettingTable(Uri uri, Azure.Core.TokenCredential tokenCredential)
        {
            this.baseTable = new($"Settings", new SettingRecord().PartitionKey, uri, tokenCredential);
        }

        public SettingRecord GetRecord(string rowKey) => baseTable.GetRecord(rowKey);

        public Pageable<SettingRecord> Query(System.Linq.Expressions.Expression<Func<SettingRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null)
            => baseTable.Query(filter, maxPerPage, select);

        public bool Add(SettingRecord record) => baseTable.Add(record);

        public bool Upsert(SettingRecord record) => baseTable.Upsert(record);

        public bool Delete(SettingRecord record) => baseTable.Delete(record);

        public bool Delete(string rowKey) => baseTable.Delete(rowKey );

        public bool DeleteTable() => baseTable.DeleteTable(); 

    }

}
