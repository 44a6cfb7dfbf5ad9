namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// What the simulator's dialogs share of the application.
    /// </summary>
    static class SimulatorApp
    {
        public const string MessageBoxTitle = "BRASATEC Simulator";
    }
}
