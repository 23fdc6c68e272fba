/// <summary>
/// Enumerates twelve node kinds, including Battery, Wire, AND/OR/NOT/XOR, Lamp and Door.
/// </summary>
public enum NodeType
{
	Battery,
	Button,
	Switch,
	Wire,
	AND,
	OR,
	NOT,
	XOR,
	Lamp,
	Door,
	Timer,
	Consumer
}
