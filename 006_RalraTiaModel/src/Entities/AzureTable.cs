/*
 * Wraps an Azure Data Tables TableClient for one table and one partition, giving typed get, query,
 * add, upsert and delete calls in sync and async forms. The client is created lazily on first use,
 * from endpoint and credential when both are given, otherwise from the connection string. Each
 * operation first runs a create-if-missing step once per instance, guarded by a flag, and writes
 * report success as a bool taken from the HTTP status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Azure;
using Azure.Data.Tables;
using Azure.Core;
using System.Linq.Expressions;

namespace RalraTia.Model.Entities
{
	public class AzureTable<T> : IAzureTable<T> where T : class, ITableEntity, new()
	{
		readonly string tableConnectionString;
		readonly string tableName;
		readonly string partitionKey;
		readonly TokenCredential tokenCredential;
		readonly Uri uriEndPoint;
		TableClient client;
		/// <summary>
		/// Stays false until a CreateIfNotExists call returns normally; if that call throws, the
		/// flag remains false and the next operation tries again.
		/// </summary>
		bool tableVerified = false; // set to true if the table needed was created.

		public AzureTable(string tableName, string partitionKey, string connectionString)
		{
			this.tableConnectionString = connectionString ?? throw new ArgumentNullException("connectionString");
			this.tableName = tableName ?? throw new ArgumentNullException("tableName");
			this.partitionKey = partitionKey ?? throw new ArgumentNullException("partitionKey");
		}
		/// <summary>
		/// Unlike the connection-string constructor, this one accepts a null endpoint or
		/// credential; the Client getter then falls back to the connection string, which is left
		/// null here.
		/// </summary>
		public AzureTable(string tableName, string partitionKey, Uri uriEndPoint, TokenCredential tokenCredential)
		{
			this.tableName = tableName ?? throw new ArgumentNullException("tableName");
			this.partitionKey = partitionKey ?? throw new ArgumentNullException("partitionKey");
			this.tokenCredential = tokenCredential;
			this.uriEndPoint = uriEndPoint;
		}

		TableClient Client
		{
			get
			{
				if (client == null)
				{
					if (tokenCredential != null && uriEndPoint != null)
						client = new TableClient(uriEndPoint, tableName, tokenCredential);
					else
						client = new TableClient(tableConnectionString, tableName);
				}

				return client;
			}
		}

		/// <summary>
		/// Retrieve a table record 
		/// </summary>
		/// <param name="rowKey">primary key of the record</param>
		/// <returns></returns>
		public T GetRecord(string rowKey)
		{
			CreateIfNotExist();
			try
			{
				// Reads are confined to this instance's partition, so a row stored under another
				// partition key is not found even with the right row key.
				return Client.GetEntity<T>(partitionKey, rowKey).Value;
			}
			catch (RequestFailedException e)
			{
				// Any request failure, not only a missing row, yields null; only the not-found
				// case writes a console message.
				if (e.ErrorCode == "ResourceNotFound")
					Console.WriteLine($"Record with RowKey '{rowKey}' was not found.");
				return null;
			}
		}

		public async Task<T> GetRecordAsync(string rowKey)
		{
			await CreateIfNotExistAsync();
			try
			{
				var result = await Client.GetEntityAsync<T>(partitionKey, rowKey);
				return result.Value;
			}
			catch (RequestFailedException e)
			{
				if (e.ErrorCode == "ResourceNotFound")
					Console.WriteLine($"Record with RowKey '{rowKey}' was not found.");
				return null;
			}
		}

		public Pageable<T> Query(Expression<Func<T, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null)
		{
			CreateIfNotExist();
			return Client.Query<T>(filter, maxPerPage, select);
			
		}

		public async Task<AsyncPageable<T>> QueryAsync(Expression<Func<T, bool>> filter, int? maxPerPage = null, IEnumerable<string> select = null)
		{
			await CreateIfNotExistAsync();
			return Client.QueryAsync<T>(filter, maxPerPage, select);
		}

		public bool Add(T record)
		{
			CreateIfNotExist();
			if (!tableVerified) return false;
			try
			{
				var result = Client.AddEntity(record);
				// Success means status 204; an existing row with the same keys returns false,
				// while any other service error propagates to the caller.
				return result.Status == 204;
			}
			catch (RequestFailedException e) when (e.ErrorCode == "EntityAlreadyExists")
			{
				return false;
			}
		}

		public async Task<bool> AddAsync( T record)
		{
			await CreateIfNotExistAsync();
			if (!tableVerified) return false;
			try
			{
				var result = await Client.AddEntityAsync(record);
				return result.Status == 204;
			}
			catch (RequestFailedException e) when (e.ErrorCode == "EntityAlreadyExists")
			{
				return false;
			}
		}

		public bool Upsert( T record)
		{
			CreateIfNotExist();
			if (!tableVerified) return false;
			
			// Upsert writes over an existing row with no duplicate check, and service errors are
			// not caught here.
			var result = Client.UpsertEntity(record);
			return result.Status == 204;
		}

		public async Task<bool> UpsertAsync( T record)
		{
			await CreateIfNotExistAsync();
			var result = await Client.UpsertEntityAsync(record);
			return result.Status == 204;
		}

		public bool Delete(T record)
		{
			CreateIfNotExist();
			if (!tableVerified) return false;
			// Uses the record's own partition key, not this instance's, so a record carrying a
			// different PartitionKey is deleted from that partition.
			var result = Client.DeleteEntity(record.PartitionKey, record.RowKey);
			return result.Status == 204;
		}

		public async Task<bool> DeleteAsync( T record)
		{
			await CreateIfNotExistAsync();
			if (!tableVerified) return false;
			var result = await Client.DeleteEntityAsync(record.PartitionKey, record.RowKey);
			return result.Status == 204;
		}

		public bool Delete(string rowKey)
		{
			CreateIfNotExist();
			if (!tableVerified) return false;
			var result = Client.DeleteEntity(partitionKey, rowKey);
			return result.Status == 204;
		}

		public async Task<bool> DeleteAsync(string rowKey)
		{
			await CreateIfNotExistAsync();
			if (!tableVerified) return false;
			var result = await Client.DeleteEntityAsync(partitionKey, rowKey);
			return result.Status == 204;
		}

		public async Task<bool> DeleteBatchAsync(IEnumerable<string> rowKeys)
		{
			CreateIfNotExist();
			if (!tableVerified) return false;
			List<TableTransactionAction> batch = new List<TableTransactionAction>();
			foreach (var rk in rowKeys)
			{
				// Building every action from this.partitionKey keeps the batch in one partition,
				// which table transactions require; the service also caps a transaction at 100
				// actions.
				batch.Add(new TableTransactionAction(TableTransactionActionType.Delete, new TableEntity() { PartitionKey = this.partitionKey, RowKey = rk, }));
			}
			try
			{
				var result = await Client.SubmitTransactionAsync(batch);
				// True only when every sub-response is 204; any exception, including a rejected
				// transaction, returns false.
				return result.Value.All(r => r.Status == 204);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Delete the table containing the records, used for cleanup. Table must be rebuilt for any additional use.
		/// </summary>
		/// <returns></returns>
		public bool DeleteTable()
		{
			CreateIfNotExist();
			if (!tableVerified) return false;
			// After deletion the flag stays true, so later calls on this instance do not recreate
			// the table.
			var result = Client.Delete();
			return result.Status == 204;
		}

		public async Task<bool> DeleteTableAsync()
		{
			await CreateIfNotExistAsync();
			if (!tableVerified) return false;
			var result = await Client.DeleteAsync();
			return result.Status == 204;
		}

		void CreateIfNotExist()
		{
			if (tableVerified) return;
			Client.CreateIfNotExists();
			tableVerified = true;
		}
		async Task CreateIfNotExistAsync()
		{
			if (tableVerified) return;
			await Client.CreateIfNotExistsAsync();
			tableVerified = true;
		}
	}
}
