/// <summary>
/// Controls read from the controls file (keys parsed by name, case ignored).
/// The movement controls LeftUp..AltRight must stay contiguous: CONTROLS_CONTAINER loops over them.
/// </summary>
public enum CONTROL_NAME
{
	LeftUp,
	LeftDown,
	RightUp,
	RightDown,
	AltUp,
	AltDown,
	AltLeft,
	AltRight,
	ToggleSprint,
	ToggleWrite,
	CancelWord,
	PauseMenu,
	None
}
