/*
 * Holds the current tutorial step in one static field.
 */
using TorveLix.Perudo.PerudoServices.Analytics;

public class TutoAdvancement {
	public static StepId currentTutoStep;

}
