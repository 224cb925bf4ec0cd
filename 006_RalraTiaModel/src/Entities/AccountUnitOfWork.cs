/*
 * Holds lazily created table accessors for the per-account record types: alerts, distribution
 * prep, file status, opt params, projects, reports and scenarios. Each constructor picks one way
 * to connect, either a connection string or an endpoint URI with a token credential, and stores it
 * in fields. It then wraps one AzureTable factory per record type in a Lazy. A table object is
 * built only when its property is first read, from the stored connection values, and the same
 * instance is returned on every later read.
 */
using RalraTia.Model.Entities.Application;

using Azure.Core;

using System;

namespace RalraTia.Model.Entities
{
    public class AccountUnitOfWork
    {
        /// <summary>
        /// The connection string is checked only for null here; an empty or malformed string is
        /// passed on unchanged to each AzureTable when that table is first built.
        /// </summary>
        public AccountUnitOfWork(string connectionString)
        {
            // The field must be set before the Lazy wrappers below, because their factories read
            // _connectionString at first access rather than capturing the argument.
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _alertTable = new Lazy<IAzureTable<Account.AlertRecord>>(() => new AzureTable<Account.AlertRecord>("Alerts", "RalraTia.Model.AlertItem", _connectionString));
            _distributionPrepTable = new Lazy<IAzureTable<Account.DistributionPrepRecord>>(() => new AzureTable<Account.DistributionPrepRecord>("DistributionPrep", "RalraTia.Model.DistributionPrep", _connectionString));
            _fileStatusTable = new Lazy<IAzureTable<Account.FileStatusRecord>>(() => new AzureTable<Account.FileStatusRecord>("Files", "RalraTia.Model.FileStatus", _connectionString));
            _optParamTable = new Lazy<IAzureTable<Account.OptParamRecord>>(() => new AzureTable<Account.OptParamRecord>("OptParams", "RalraTia.Model.OptParameter", _connectionString));
            _projectTable = new Lazy<IAzureTable<Account.ProjectRecord>>(() => new AzureTable<Account.ProjectRecord>("Projects", "RalraTia.Model.ProjectItem", _connectionString));
            _reportTable = new Lazy<IAzureTable<Account.ReportRecord>>(() => new AzureTable<Account.ReportRecord>("Reports", "RalraTia.Model.ReportItem", _connectionString));
            _scenarioTable = new Lazy<IAzureTable<Account.ScenarioRecord>>(() => new AzureTable<Account.ScenarioRecord>("Scenarios", "RalraTia.Model.ScenarioItem", _connectionString));
        }

        public AccountUnitOfWork(string uri, object tokenCredential)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));
            if (tokenCredential == null) throw new ArgumentNullException(nameof(tokenCredential));
            // Uri's constructor throws UriFormatException for a malformed or relative string, so a
            // bad URI fails here rather than at first table access.
            _uri = new Uri(uri);
            // The as-cast yields null for an object that is not a TokenCredential; only a null
            // argument is rejected above, so such a value reaches the tables as null.
            _tokenCredential = tokenCredential as TokenCredential;
            _alertTable = new Lazy<IAzureTable<Account.AlertRecord>>(() => new AzureTable<Account.AlertRecord>("Alerts", "RalraTia.Model.AlertItem", _uri, _tokenCredential));
            _distributionPrepTable = new Lazy<IAzureTable<Account.DistributionPrepRecord>>(() => new AzureTable<Account.DistributionPrepRecord>("DistributionPrep", "RalraTia.Model.DistributionPrep", _uri, _tokenCredential));
            _fileStatusTable = new Lazy<IAzureTable<Account.FileStatusRecord>>(() => new AzureTable<Account.FileStatusRecord>("Files", "RalraTia.Model.FileStatus", _uri, _tokenCredential));
            _optParamTable = new Lazy<IAzureTable<Account.OptParamRecord>>(() => new AzureTable<Account.OptParamRecord>("OptParams", "RalraTia.Model.OptParameter", _uri, _tokenCredential));
            _projectTable = new Lazy<IAzureTable<Account.ProjectRecord>>(() => new AzureTable<Account.ProjectRecord>("Projects", "RalraTia.Model.ProjectItem", _uri, _tokenCredential));
            _reportTable = new Lazy<IAzureTable<Account.ReportRecord>>(() => new AzureTable<Account.ReportRecord>("Reports", "RalraTia.Model.ReportItem", _uri, _tokenCredential));
            _scenarioTable = new Lazy<IAzureTable<Account.ScenarioRecord>>(() => new AzureTable<Account.ScenarioRecord>("Scenarios", "RalraTia.Model.ScenarioItem", _uri, _tokenCredential));
        }

        /// <summary>
        /// Reading Value runs the factory once and caches the table. With Lazy's default
        /// thread-safe mode, concurrent first reads build a single instance, and an exception
        /// thrown by the factory is cached and rethrown on later reads.
        /// </summary>
        public IAzureTable<Account.AlertRecord> Alerts { get => _alertTable.Value; }
        public IAzureTable<Account.DistributionPrepRecord> DistributionPrep { get => _distributionPrepTable.Value; }
        public IAzureTable<Account.FileStatusRecord> FileStatus { get => _fileStatusTable.Value; }
        public IAzureTable<Account.OptParamRecord> OptParams { get => _optParamTable.Value; }
        public IAzureTable<Account.ProjectRecord> Projects { get => _projectTable.Value; }
        public IAzureTable<Account.ReportRecord> Reports { get => _reportTable.Value; }
        public IAzureTable<Account.ScenarioRecord> Scenarios { get => _scenarioTable.Value; }

        /// <summary>
        /// Only one set of connection fields is filled, depending on which constructor ran; the
        /// other stays null.
        /// </summary>
        private string _connectionString = null;
        private Uri _uri = null;
        private TokenCredential _tokenCredential = null;

        /// <summary>
        /// Each wrapper is assigned exactly once, in whichever constructor runs, and the table
        /// objects are never replaced afterwards.
        /// </summary>
        readonly Lazy<IAzureTable<Account.AlertRecord>> _alertTable = null;
        readonly Lazy<IAzureTable<Account.DistributionPrepRecord>> _distributionPrepTable = null;
        readonly Lazy<IAzureTable<Account.FileStatusRecord>> _fileStatusTable = null;
        readonly Lazy<IAzureTable<Account.OptParamRecord>> _optParamTable = null;
        readonly Lazy<IAzureTable<Account.ProjectRecord>> _projectTable = null;
        readonly Lazy<IAzureTable<Account.ReportRecord>> _reportTable = null;
        readonly Lazy<IAzureTable<Account.ScenarioRecord>> _scenarioTable = null;
    }
}
