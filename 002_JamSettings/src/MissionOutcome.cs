/// <summary>
/// How a mission ended; Limped sits between Success and Failure.
/// </summary>
public enum MissionOutcome
{
	Success,
	Limped,
	Failure
}
