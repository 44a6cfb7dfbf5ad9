/*
 * The simulation methods SimulationMethodFactory can build, each with a readable description.
 */
using System.ComponentModel;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
	public enum SimulationMethod
	{
		[Description("Randomized First Choice")]
		RFC
	}
}
