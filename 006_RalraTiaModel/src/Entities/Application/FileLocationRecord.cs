/*
 * Records where a file sits in blob storage and where it is to go, as a table row in its own fixed
 * partition.
 */
using System;
using Azure;
using Azure.Data.Tables;

namespace RalraTia.Model.Entities.Application
{
	public class FileLocationRecord : TableEntityBase
	{
		public FileLocationRecord()
		{
			// Every new instance gets a random GUID row key, so separately built records get
			// distinct keys.
			RowKey = System.Guid.NewGuid().ToString();
		}
		public override string PartitionKey { get; set; } = "RalraTia.Model.FileLocationRecord";
		public string DisplayName { get; set; }
		public string Description { get; set; }
		public string FileType { get; set; }
		public string BlobContainer { get; set; }
		public string Path { get; set; }
		public string TargetBlobContainer { get; set; }
		public string TargetPath { get; set; }
		public DateTime Modified { get; set; } = DateTime.UtcNow;
		public string ModifiedBy { get; set; }
	}

}
