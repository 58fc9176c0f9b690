/// <summary>
/// Tests FlexibleColor components.
/// </summary>
public static class FlexibleColorHelper {

	/// <summary>
	/// True when every primary of component is part of color.
	/// </summary>
	public static bool ContainsColor(this FlexibleColor color, FlexibleColor component) {
		return (color & component) == component;
	}
}
