/*
 * Contract for run settings, implemented by Config and collected as a list in ConfigEnvironments.
 * Most members are read-write strings. OS, OSDirectoryRoot and the four endpoint URIs are
 * read-only because Config derives them from other members. IConfigManager turns an IConfig into a
 * UserSetting through LoadUser.
 */
using RalraTia.Model;
using System;
using System.Collections.Generic;

namespace RalraTia.Core
{
    public interface IConfig
    {
        string Environment { get; set; }
        /// <summary>
        /// Read-only; Config reports "windows" or "linux" according to the running platform.
        /// </summary>
        string OS { get; }
        string OSDirectoryRoot { get; }

        /// <summary>
        /// WorkerID : Email
        /// </summary>
        string UserID { get; set; }

        string UserName { get; set; }
        

        string QueueUrl { get; set;  }
        string ContainerName { get; set; }
        string UserConnectionString { get; set; }
        
        string EndpointSuffix { get; set; }
        string DefaultEndpointsProtocol { get; set; }

        string ScenarioName { get; set; }
        string Project { get; set; }

        string SqlConnectionString { get; set; }
        DBConnectionTypes DBType { get; set; }
        int BatchSize { get; set; }

        string WorkingDirectory { get; set; }

        string LogFile { get; set; }

        string RunID { get; set; }

        string AdminConnectionString { get; set; }
        string SBConnectionString { get; set; }
        bool Debug { get; set; }
        string ClientID { get; set; }
        string TenantID { get; set; }
        string ClientSecret { get; set; }
        string PostgresClientSecret { get; set; }
        /// <summary>
        /// Microsoft.Azure.KeyVault.KeyVaultClient
        /// </summary>
        object TokenCredential { get; set; }
        string AADInstance { get; set; }

        /// <summary>
        /// for use with test sub
        /// </summary>
        string AdminContainerName { get; set; }
        string UserContainerName { get; set; }
        string ServiceBusEndPoint { get; set; }

        string KeyVaultUri { get; set; }
        string KeyVaultServiceBusConnectionStringName { get; set; }
        string KeyVaultAdminStorageConnectionStringName { get; set; }
        string KeyVaultWorkerManagerClientSecretName { get; set; }
        string RedirectUri { get; set; }
        string WorkerStartStage { get; set; }

        /// <summary>
        /// In Config the user endpoints are rebuilt on each read and can be null after a failed
        /// build, while the admin endpoints are cached after their first read.
        /// </summary>
        Uri UserTableEndpoint { get; }
        Uri AdminTableEndPoint { get; }
        Uri UserBlobEndPoint { get; }
        Uri AdminBlobEndPoint { get; }

        Uri GetBlobEndPoint(string ContainerName);
        string DefaultOptimizerQueue { get; set; }
        List<ConfigListenOn> ListenOn { get; set; }
        /// <summary>
        /// Config stores this value lower-cased.
        /// </summary>
        string Branch { get; set; }
    }

    public interface IConfigManager
    {
        UserSetting LoadUser(IConfig config);
    }
}
