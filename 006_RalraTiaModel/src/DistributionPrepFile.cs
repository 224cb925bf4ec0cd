/*
 * Holds one file path with its distribution-prep file type and a flag telling whether it counts as
 * such.
 */
using RalraTia.Model.Enums;
using System.Collections.Concurrent;

namespace RalraTia.Model
{
    public class DistributionPrepFile
    {
        public string File { get; set; }
        public DistributionPrepFileTypeEnum FileType { get; set; }
        public bool IsDistributionPrepFile { get; set; }
        
    }
}
