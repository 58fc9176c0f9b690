/*
 * Exposes the game object's own active flag as InUse, changing it only when the value differs.
 */
using UnityEngine;

public class ControllableEntity : MonoBehaviour {
	public bool InUse {
		get {
			return gameObject.activeSelf;
		}

		set {
			if (gameObject.activeSelf == value) return;
			gameObject.SetActive(value);
		}
	}
}
