/*
 * Maps a SimulationMethod value to the ISimulationMethod that computes shares. Only RFC is
 * handled, built from useNone and the scenario's correlated-error attributes.
 */
using System;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
	public static class SimulationMethodFactory
	{
		public static ISimulationMethod Create(SimulationMethod method, IConjointExerciseInfo exercise, IAttributeModel model, bool useNone, ConjointScenarioSettings settings)
		{
			switch (method)
			{
				case SimulationMethod.RFC:
					return new RandomizedFirstChoice(useNone, settings.RFCSettings.AttributesUsingCorrelatedError);
				default:
					// Any other value, such as an undefined number cast to the enum, throws.
					throw new ArgumentException("Unknown simulation method " + method + ".");
			}
		}
	}
}
