using System.Collections.Generic;

namespace BRASATEC.Data.Conjoint
{
	/// <summary>
	/// One conjoint exercise of a study: its attributes, pricing, holdouts, prohibitions, utility
	/// runs, simulation scenarios and settings. Local members are the ones the simulator keeps
	/// itself, beside those that come from the study.
	/// </summary>
	public interface IConjointExerciseInfo
	{
		string ExerciseLabel { get; }
		bool NoneParameter { get; }

		IAttributeInfo AttributeInfo { get; }
		IConditionalPriceInfo ConditionalPriceInfo { get; }
		IConditionalPriceInfo LocalConditionalPriceInfo { get; }
		IHoldoutTaskInfo HoldoutTaskInfo { get; }
		IHoldoutTaskInfo LocalHoldoutTaskInfo { get; }
		IProhibitedCombinationInfo ProhibitionInfo { get; }
		IProhibitedCombinationInfo LocalProhibitionInfo { get; }
		IUtilityRunManager UtilityManager { get; }

		IEnumerable<ConjointScenario> Scenarios { get; set; }

		bool ExcludeProhibitionsFromSearch { get; set; }
		bool ShareExponent { get; set; }
		bool ShareRFCSettings { get; set; }
		bool ShareSoPSettings { get; set; }
		bool ShowErrorForProhibitions { get; set; }
		bool ShowRFCAttributeCorrelatedErrorWarning { get; set; }
	}

	/// <summary>
	/// The holdout tasks of an exercise.
	/// </summary>
	public interface IHoldoutTaskInfo
	{
	}

	/// <summary>
	/// The combinations of levels that may not appear together.
	/// </summary>
	public interface IProhibitedCombinationInfo
	{
	}

	/// <summary>
	/// The utility runs estimated for an exercise.
	/// </summary>
	public interface IUtilityRunManager
	{
	}

	/// <summary>
	/// A set of products simulated together.
	/// </summary>
	public class ConjointScenario
	{
	}
}
