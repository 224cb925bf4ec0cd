using System;

namespace RalraTia.Model.Entities.Account
{
    public class FileStatusRecord : TableEntityBase
    {
        public override string PartitionKey { get; set; } = "RalraTia.Model.FileStatus";
        String _scenarioID;
        /// <summary>
        /// Scenario ID as defined in user directory
        /// </summary>
        public string ScenarioID
        {
            get { return _scenarioID; }
            set
            {
                if (_scenarioID != value)
                {
                    _scenarioID = value;
                    CalcKey();
                }
            }
        }
        public string SourceType { get; set; }
        String _fileName;
        /// <summary>
        /// File name
        /// </summary>
        /// <remarks>
        /// Combines with Directory to create a unique RowKey
        /// </remarks>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    CalcKey();
                }
            }
        }

        public int? RecordCount { get; set; }
        public string Description { get; set; }
        public string Fields { get; set; }
        public string Delimiter { get; set; }
        public string Extension { get; set; }

        public string FieldTypes { get; set; }
        public string ValidateInstructions { get; set; }
        public string RelatedTask { get; set; }
        public string DBObject { get; set; }
        String _directory;
        /// <summary>
        /// Subdirectory relative to the user data root directory
        /// </summary>
        /// <remarks>
        /// Combines with FileName to create a unique RowKey
        /// </remarks>
        public string Directory
        {
            get { return _directory; }
            set
            {
                if (_directory != value)
                {
                    _directory = value;
                    CalcKey();
                }
            }
        }
        public string ContainingFile { get; set; }
        public bool PotentialIssue { get; set; } = false;
        public bool IsZipFile { get; set; } = false;
        /// <summary>
        /// Timestamp of last modification to the file
        /// </summary>
        public DateTime LastUpdated { get; set; }
        /// <summary>
        /// Checksum of last modification to the file
        /// </summary>
        /// <remarks>
        /// Used to detect changes which may require clearing production data 
        /// </remarks>
        public string CheckSum { get; set; }
       
        void CalcKey()
        {
            RowKey = (ScenarioID + "_" + Directory + "_" + FileName).Replace('/', '-');
        }

    }
}
