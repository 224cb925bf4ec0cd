/*
 * Stores one named setting as a table row in a fixed partition, with the row key kept equal to the
 * name whenever the name changes.
 */
using Azure;
using Azure.Data.Tables;

namespace RalraTia.Model.Entities.Application
{
    public class SettingRecord : TableEntityBase
    {
		private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    RowKey = _name;
                }
            }
        }
        public string Value { get; set; }
        public override string PartitionKey { get; set; } = "RalraTia.Model.SettingItem";
        public string Description { get; set; }
    }
}
