/// <summary>
/// Mission stages, declared in the order they are played.
/// </summary>
public enum MissionPhase
{
	Assembly,
	Test,
	Flight,
	Finished
}
