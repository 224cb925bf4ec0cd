/*
 * Describes one template file entry for table storage; every new instance, including one built
 * only to read its PartitionKey, gets a fresh random GUID as RowKey in its constructor.
 */
using System;
using System.Security.Cryptography;

namespace RalraTia.Model.Entities.Application
{
    public class TemplateFileRecord : TableEntityBase
    {
        public override string PartitionKey { get; set; } = "RalraTia.Model.TemplateFileItem";
        /// <summary>
        /// File name
        /// </summary>
        public string FileName { get; set; }
        public string TargetFileName { get; set; }
        public DateTime Modified { get; set; }
        public string ModifiedBy { get; set; }
        public string FileLocationID { get; set; }
       
        public TemplateFileRecord(): base()
        {
            RowKey = Guid.NewGuid().ToString();
        }

    }
}
