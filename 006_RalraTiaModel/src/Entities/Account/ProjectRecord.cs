/*
 * Holds one project's descriptive fields and its per-stage status values, each starting at
 * StatusType.None, as a table entity whose RowKey is its ProjectID.
 */
using RalraTia.Model.Enums;
using System;

namespace RalraTia.Model.Entities.Account;

/// <summary>
/// One "row" representing a LaneGenesis project in storage
/// </summary>
public class ProjectRecord : TableEntityBase
{
    public override string PartitionKey { get; set; } = "RalraTia.Model.ProjectItem";
    Guid _projectID;
    /// <summary>
    /// unique identifying this project
    /// </summary>
    public Guid ProjectID 
    {
        get { return _projectID; }
        set
        {
            // The field starts as Guid.Empty, so RowKey is set only once ProjectID receives a
            // different Guid; assigning the same value leaves RowKey untouched.
            if (_projectID != value)
            {
                _projectID = value;
                CalcKey();
            }
        }
    } 
    public string Name { get; set; }
    public string Author { get; set; }
    public DateTime? CreatedOn { get; set; }
    public string Description { get; set; }
    public int ScenarioCount { get; set; } = 0;
    public StatusType FileUploadStatus { get; set; } = StatusType.None;
    public StatusType ValidationStatus { get; set; } = StatusType.None;
    public StatusType LaneGenStatus { get; set; } = StatusType.None;
    public StatusType OptimizerStatus { get; set; } = StatusType.None;
    public StatusType ReportStatus { get; set; } = StatusType.None;

    void CalcKey()
    {
        // Guid.ToString gives the hyphenated 36-character form.
        RowKey = ProjectID.ToString();
    }
}
