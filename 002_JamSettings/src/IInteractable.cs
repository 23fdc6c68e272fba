/// <summary>
/// Contract for usable objects: a prompt text, an availability flag and an action.
/// </summary>
public interface IInteractable
{
	string PromptText { get; }

	bool IsAvailable { get; }

	void Interact();
}
