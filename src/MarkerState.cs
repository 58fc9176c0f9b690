/// <summary>
/// Detection state of a MarkerObject.
/// </summary>
public enum MarkerState {
	NotFound,
	Recognized,
	IllegalPosition,
	MissingButRequired
}
