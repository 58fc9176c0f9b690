/*
 * Maps each FlexibleColor value to an inspector-editable Unity color. The lookup table is built
 * lazily on the first GetColor call, from the seven serialized fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
class FlexibleColorAssignment {

	[SerializeField]
	private Color a = Color.red;
	[SerializeField]
	private Color b = Color.blue;
	[SerializeField]
	private Color c = Color.yellow;
	[SerializeField]
	private Color ab = Color.magenta;
	[SerializeField]
	private Color ac = new Color(1, 0.5f, 0);
	[SerializeField]
	private Color bc = Color.green;
	[SerializeField]
	private Color abc = Color.white;

	private Dictionary<FlexibleColor, Color> colorMap;

	private void InitializeMap() {
		colorMap = new Dictionary<FlexibleColor, Color>();
		colorMap[FlexibleColor.A] = a;
		colorMap[FlexibleColor.B] = b;
		colorMap[FlexibleColor.C] = c;
		colorMap[FlexibleColor.AB] = ab;
		colorMap[FlexibleColor.AC] = ac;
		colorMap[FlexibleColor.BC] = bc;
		colorMap[FlexibleColor.ABC] = abc;
	}

	public Color GetColor(FlexibleColor flexibleColor) {
		// The map is built only once, so later changes to the fields do not reach a map that
		// already exists.
		if (colorMap == null) InitializeMap();

		// An enum value outside the seven mapped ones throws instead of returning a default color.
		if (!colorMap.ContainsKey(flexibleColor))
			throw new Exception("Unknown color: " + flexibleColor);

		return colorMap[flexibleColor];
	}
}
