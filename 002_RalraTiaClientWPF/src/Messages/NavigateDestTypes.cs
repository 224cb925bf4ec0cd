/*
 * Declares the two places a navigation can target: a scenario or a project.
 */
using System.Windows.Controls;

namespace RalraTia.Client.WPF.Messages
{
    public enum NavigateDestTypes 
    { 
        Scenario, 
        Project
    }
}
