/*
 * Base for the table records, implementing ITableEntity with a partition key that falls back to
 * the runtime type's full name when it is unset or empty.
 */
using Azure;
using Azure.Data.Tables;
using System;
using System.Text.Json.Serialization;

namespace RalraTia.Model.Entities
{
	public class TableEntityBase : ITableEntity
	{
		private string _partitionKey;

		public virtual string PartitionKey
		{
			get
			{
				if (string.IsNullOrEmpty(_partitionKey))
					_partitionKey = this.GetType().ToString();
				return this._partitionKey;
			}
			set
			{
				_partitionKey = value;
			}
		}
		public virtual string RowKey { get; set; }
		public virtual DateTimeOffset? Timestamp { get; set; }

		[JsonIgnore]
		public ETag ETag { get; set; }
	}
}
