/// <summary>
/// Colour of lasers and enemies, built from the three primaries A, B and C.
/// </summary>
[System.Flags]
public enum FlexibleColor {
	None = 0,
	A = 1,
	B = 2,
	C = 4,
	AB = A | B,
	AC = A | C,
	BC = B | C,
	ABC = A | B | C
}
