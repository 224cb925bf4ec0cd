/*
 * Defines the report entity stored in the Reports table and a table class that forwards each
 * IAzureTable call to an inner AzureTable. A record's RowKey is its ReportID's string form,
 * recalculated when ReportID changes. Both constructors pass the record's default partition key to
 * AzureTable.
 */
using Azure;
using Azure.Core;
using Azure.Data.Tables;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.Json;

namespace RalraTia.Model.Entities.Account
{
    /// <summary>
    /// Record for the Reports/Templates PartitionKey.
    /// </summary>
    public class ReportRecord : TableEntityBase
    {
        /// <summary>
        /// ReportTable reads this default from a fresh instance and hands it to AzureTable, so
        /// changing it changes the partition the table uses.
        /// </summary>
        public override string PartitionKey { get; set; } = "RalraTia.Model.ReportItem";
        private Guid _reportID;

        /// <summary>
        /// Setting ReportID also sets RowKey, for example a new Guid gives its 36-character text.
        /// Assigning Guid.Empty to a fresh record leaves RowKey untouched, because the field
        /// already equals Guid.Empty.
        /// </summary>
        public Guid ReportID
        {
            get { return _reportID; }
            set { if (_reportID != value) { _reportID = value; CalcKey(); } }
        }

        public string Name { get; set; }
        public string Note { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string Settings { get; set; }
        public string ProjectsOrScenariosToInclude { get; set; }
        public bool IncludeAllReports { get; set; }
        public string ReportsToInclude { get; set; }
        public string ReportViewPath { get; set; }

        private void CalcKey()
        {
            RowKey = ReportID.ToString();
        }
    }

    public class ReportTable : IAzureTable<ReportRecord>
    {
        private readonly AzureTable<ReportRecord> baseTable;

        public ReportTable(string connectionString)
        {
            // The table name "Reports" and the partition key are fixed here; the two constructors
            // differ only in how they connect, by connection string or by endpoint and token.
            baseTable = new AzureTable<ReportRecord>("Reports", new ReportRecord().PartitionKey, connectionString);
        }

        public ReportTable(Uri uri, TokenCredential tokenCredential)
        {
            baseTable = new AzureTable<ReportRecord>("Reports", new ReportRecord().PartitionKey, uri, tokenCredential);
        }
        /// <summary>
        /// This and each member below pass their arguments to baseTable unchanged and return its
        /// result.
        /// </summary>
        public ReportRecord GetRecord(string rowKey) => baseTable.GetRecord(rowKey);

        public Pageable<ReportRecord> Query(Expression<Func<ReportRecord, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null) => baseTable.Query(filter, maxPerPage, select);

        public bool Add(ReportRecord record) => baseTable.Add(record);

        public bool Upsert(ReportRecord record) => baseTable.Upsert(record);

        public bool Delete(ReportRecord record) => baseTable.Delete(record);

        public bool Delete(string rowKey) => baseTable.Delete(rowKey);

        public bool DeleteTable() => baseTable.DeleteTable();

    }
}
