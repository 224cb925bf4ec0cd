/*
 * A message naming a scenario. The Send extension broadcasts it on the default weak-reference
 * messenger to recipients registered for ScenarioChanged.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace RalraTia.Client.WPF.Messages
{
    public class ScenarioChanged
    {
        public string Scenario { get; set; }
    }
    public static class ScenarioChangedExtension
    {
        public static void Send(this ScenarioChanged message)
        {
            WeakReferenceMessenger.Default.Send<ScenarioChanged>(message);
        }
    }
}
