/*
 * Tests ConfigManager.LoadUser and SaveUser against Users and Accounts rows written by AddUser.
 * LoadUser reads the user named by config.UserID, copies its fields onto the Config, and returns a
 * UserSetting. The account row decides DefaultOptimizerQueue, and a missing user or account throws
 * an exception with a fixed message. Tables are reached either through
 * ConfigManager.TableConnectionString or through the config's AdminConnectionString. The file also
 * uses reflection, through Private, to check that KeyVaultProvider and GraphProvider instances
 * keep their own clients, and it checks MapFromUserRecords.
 */
using System;
using System.Linq;
using System.Reflection;
using Azure.Data.Tables;
using Azure.Identity;
using Azure.Security.KeyVault.Secrets;
using RalraTia.Core;
using RalraTia.Core.Azure;
using RalraTia.Model;
using RalraTia.Model.Entities.Application;
using Xunit;

namespace RalraTia.Tests
{
    public class ConfigManagerTests
    {
        /// <summary>A Users row and, unless account is null, its Accounts row.</summary>
        static UserRecord AddUser(string account, string queue = null)
        {
            // With a null account, AccountID still gets a value, but no Accounts row is written,
            // so the user points at a missing account. AutoUpdate starts false so the save test
            // can see it change.
            var user = new UserRecord { ID = Guid.NewGuid(), AccountID = account ?? Storage.UniqueName("none"), CustomerName = "Ann", UserStorageAccount = "annstore", AutoUpdate = false };
            new UserTable(Storage.ConnectionString).Upsert(user);
            if (account != null)
                new AccountTable(Storage.ConnectionString).Upsert(new AccountRecord { AccountID = account, OptimizerQueue = queue });
            return user;
        }

        [Fact]
        public void LoadUserCopiesTheUserOntoTheConfigAndSaveUserWritesItBack()
        {
            var user = AddUser(Storage.UniqueName("acct"));
            var config = new Config { UserID = user.RowKey };
            var manager = new ConfigManager { TableConnectionString = Storage.ConnectionString };

            var setting = manager.LoadUser(config);

            Assert.Equal((user.ID, "Ann"), (setting.ID, setting.CustomerName));
            // The account row is written with a null OptimizerQueue, so DefaultOptimizerQueue
            // falls back to incoming_optimization. UserContainerName comes from the user's
            // UserStorageAccount.
            Assert.Equal(("Ann", "annstore", "incoming_optimization"), (config.UserName, config.UserContainerName, config.DefaultOptimizerQueue));

            setting.AutoUpdate = true;
            setting.UserStorageAccountKey = "secret";
            Assert.True(manager.SaveUser(setting));
            // The record is read back through UserTable, so the assertion sees what SaveUser
            // stored, not the in-memory setting.
            Assert.True(new UserTable(Storage.ConnectionString).GetRecord(user.RowKey).AutoUpdate);
            // The user's secrets stay out of the shared Users table.
            var row = new TableClient(Storage.ConnectionString, "Users").GetEntity<TableEntity>(user.PartitionKey, user.RowKey).Value;
            // The raw TableEntity shows every column in the row, including any the UserRecord type
            // would not map.
            Assert.False(row.ContainsKey(nameof(setting.UserStorageAccountKey)));
        }

        [Fact]
        public void LoadUserTakesTheAccountsQueueAndCanReachBothTablesThroughTheAdminConnection()
        {
            var user = AddUser(Storage.UniqueName("acct"), "queue7");
            var config = new Config { UserID = user.RowKey, AdminConnectionString = Storage.ConnectionString };

            // TableConnectionString is not set here, so AdminConnectionString alone must reach
            // both the Users and the Accounts tables.
            new ConfigManager().LoadUser(config);

            Assert.Equal("queue7", config.DefaultOptimizerQueue);
        }

        [Fact]
        public void LoadUserRefusesUnknownUsersAndUsersWithoutAnAccount()
        {
            var config = new Config { UserID = Guid.NewGuid().ToString(), AdminConnectionString = Storage.ConnectionString };
            var manager = new ConfigManager { TableConnectionString = Storage.ConnectionString };

            Assert.Equal("User not found", Assert.Throws<Exception>(() => manager.LoadUser(config)).Message);
            // The overload that takes an explicit user ID fails the same way as the one that reads
            // config.UserID.
            Assert.Equal("User not found", Assert.Throws<Exception>(() => manager.LoadUser(config, config.UserID)).Message);

            config.UserID = AddUser(null).RowKey;
            Assert.Equal("Account not found", Assert.Throws<Exception>(() => manager.LoadUser(config)).Message);
            // The exception comes before the queue is assigned, so the config keeps no queue from
            // the failed load.
            Assert.Null(config.DefaultOptimizerQueue);
        }

        /// <summary>
        /// Reads a non-public instance or static property, not a field, declared on T. If the name
        /// is wrong, GetProperty returns null and the call throws a NullReferenceException.
        /// </summary>
        static object Private<T>(T owner, string name) =>
            typeof(T).GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(owner);

        [Fact]
        public void EachKeyVaultProviderKeepsItsOwnVault()
        {
            var cred = new ClientSecretCredential("tenant", "client", "secret");
            var first = new KeyVaultProvider(new Config { KeyVaultUri = "https://first.vault.azure.net/", TokenCredential = cred });
            // The second provider is built only to show that creating it does not change the vault
            // the first one uses.
            new KeyVaultProvider(new Config { KeyVaultUri = "https://second.vault.azure.net/", TokenCredential = cred });

            Assert.Equal(new Uri("https://first.vault.azure.net/"), ((SecretClient)Private(first, "secretClient")).VaultUri);
        }

        [Fact]
        public void EachGraphProviderKeepsItsOwnTenantsClient()
        {
            var first = new GraphProvider(new Config { TenantID = "tenant1", ClientID = "client", ClientSecret = "secret" });
            var second = new GraphProvider(new Config { TenantID = "tenant2", ClientID = "client", ClientSecret = "secret" });

            // Two providers for different tenants must hold separate client objects.
            Assert.NotSame(Private(first, "graphClient"), Private(second, "graphClient"));
        }

        [Fact]
        public void MapFromUserRecordsKeepsEachUser()
        {
            // MapFromUserRecords is called on an instance but returns one setting per record, in
            // input order.
            var settings = new UserSetting().MapFromUserRecords(new[] { new UserRecord { CustomerName = "Ann" }, new UserRecord { CustomerName = "Bob" } });

            Assert.Equal(new[] { "Ann", "Bob" }, settings.Select(s => s.CustomerName));
        }
    }
}
