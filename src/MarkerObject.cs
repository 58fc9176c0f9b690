/*
 * Tracks one marker's detected pose, decides whether that pose is allowed, and shows indicator
 * objects to match. DetectedUpdate and NotDetectedUpdate feed in each detection result, while
 * MakeRequired, MakeUnrequired, SetImmovable, SetFreelyMoveable and SetMoveableCircle set the
 * movement rule; each of these ends in UpdateState, which recomputes State and toggles the
 * indicators. Unrequired or movable markers follow the detected pose. Immovable ones stay put and
 * are legal only while the detection lies close enough to where they stand. Start relies on the
 * ARManager fetched in Awake.
 */
using UnityEngine;
using System;

public class MarkerObject : MonoBehaviour {

	[SerializeField]
	private bool snapToOriginPlane;

	[SerializeField]
	private bool debugShowData;

	/// <summary>
	/// This is a plain delegate field, unlike the three events below, so any holder can also invoke
	/// or overwrite it.
	/// </summary>
	public Action<MarkerObject> EventPositionChanged;
	public event ARManager.DetectionChange EventDetectionStarted;
	public event ARManager.DetectionChange EventDetectionUpdated;
	public event ARManager.DetectionChange EventDetectionEnded;

	private ARManager arManager;
	private FlipCamera flipCamera;

	private GameObject legalIndicator;
	private GameObject illegalIndicator;
	private GameObject requiredNotMovableIndicator;
	/// <summary>
	/// Shows the detected pose whenever that pose is not allowed; see DetectedUpdate.
	/// </summary>
	private GameObject correctIllegalPositionHelper;

	private GameObject markerMovementCircleLegalPrefab;
	private GameObject markerMovementCircleIllegalPrefab;
	private GameObject markerMovementPerimeterPrefab;
	/// <summary>
	/// A radius from config that scales the circle visuals, separate from the radius passed to
	/// SetMoveableCircle.
	/// </summary>
	private float markerMovementCircleRadius;

	// runtime
	private GameObject markerMovementCircleLegal;
	private GameObject markerMovementCircleIllegal;
	private GameObject markerMovementPerimeter;

	/// <summary>
	/// The marker starts unrequired, movable and undetected, parked out of view by Hide.
	/// </summary>
	private void Awake() {
		Detected = false;
		Required = false;
		Moveable = true;
		State = MarkerState.NotFound;

		Hide();

		arManager = ARManager.FindInstance();
		flipCamera = FlipCamera.FindInstance();
	}

	private void Start() {
		ARManager.MarkerObjectConfigDataPackage configData = arManager.MarkerObjectConfigData;

		// Each indicator prefab is optional; a missing one leaves its field null, and UpdateState
		// skips it. Created indicators are hidden children of the marker.
		if (configData.legalMarkerIndictatorPrefab) {
			legalIndicator = (GameObject) Instantiate(configData.legalMarkerIndictatorPrefab, transform.position,
				transform.rotation);
			legalIndicator.transform.parent = transform;
			legalIndicator.SetActive(false);
		}

		if (configData.illegalMarkerIndictatorPrefab) {
			illegalIndicator = (GameObject) Instantiate(configData.illegalMarkerIndictatorPrefab, transform.position,
				transform.rotation);
			illegalIndicator.transform.parent = transform;
			illegalIndicator.SetActive(false);
		}

		if (configData.requiredNotMovableIndicatorPrefab) {
			requiredNotMovableIndicator = (GameObject) Instantiate(configData.requiredNotMovableIndicatorPrefab,
				transform.position, transform.rotation);
			requiredNotMovableIndicator.transform.parent = transform;
			requiredNotMovableIndicator.SetActive(false);
		}

		if (configData.correctIllegalPositionHelperPrefab) {
			correctIllegalPositionHelper = (GameObject) Instantiate(configData.correctIllegalPositionHelperPrefab,
				transform.position, transform.rotation);
			correctIllegalPositionHelper.transform.parent = transform;
			correctIllegalPositionHelper.SetActive(false);
		}

		// The movement-circle prefabs are only stored here; SetMoveableCircle instantiates them
		// later.
		markerMovementCircleLegalPrefab = configData.markerMovementCircleLegalPrefab;
		markerMovementCircleIllegalPrefab = configData.markerMovementCircleIllegalPrefab;
		markerMovementPerimeterPrefab = configData.markerMovementPerimeterPrefab;
		markerMovementCircleRadius = configData.markerMovementCircleRadius;
	}

	public bool SnapToOriginPlane {
		get { return snapToOriginPlane; }
	}

	public bool SnappedToOriginPlane { get; private set; }

	public Vector3 DetectedLocalPosition { get; protected set; }
	public Quaternion DetectedLocalRotation { get; protected set; }

	public bool Detected { get; private set; }

	public bool Required { get; protected set; }
	public bool Moveable { get; private set; }

	public Vector3? MoveableCenter { get; private set; }
	public float MoveableRadius { get; private set; }

	public MarkerState State { get; private set; }

	public ARManager.MarkerModelPair MarkerModelPair { get; set; }

	public void DetectedUpdate(Transform newTransform, bool snappedToOriginPlane) {
		SnappedToOriginPlane = snappedToOriginPlane;

		// The detected local pose is always recorded, even when the marker is not moved, because
		// immovable markers compare their own pose against it.
		DetectedLocalPosition = newTransform.localPosition;
		DetectedLocalRotation = newTransform.localRotation;

		if (CanBeMoved) {
			// The change event fires only for jumps beyond the manager's border, measured before
			// the transform is overwritten; smaller jitter moves the marker silently.
			if (Vector3.Distance(transform.position, newTransform.position) > arManager.MovementDetectionBorder) {

				if (EventPositionChanged != null) {
					EventPositionChanged(this);
				}
			}

			transform.position = newTransform.position;
			transform.rotation = newTransform.rotation;
		}

		// Detected must be set before UpdateState, which picks its legality branch from it.
		Detected = true;

		UpdateState();

		// The helper is a child, but it is given the detected world pose, so it shows where the
		// marker really lies when that pose is not allowed.
		if (correctIllegalPositionHelper && correctIllegalPositionHelper.activeSelf) {
			correctIllegalPositionHelper.transform.position = newTransform.position;
			correctIllegalPositionHelper.transform.rotation = newTransform.rotation;
		}
	}

	public void NotDetectedUpdate() {
		// Only the first missed update after a detection acts, so repeated misses do nothing.
		if (!Detected) return;

		Detected = false;

		// Required markers keep their last pose; unrequired ones are parked out of view.
		if (!Required) Hide();

		UpdateState();
	}

	private void Hide() {
		// Moves the marker to z = -100 instead of deactivating it, so the object keeps running.
		transform.position = new Vector3(0, 0, -100);
	}

	public void MakeRequired(bool makeImmovable) {
		// Required is set before SetImmovable, which throws for an unrequired marker.
		Required = true;

		if (makeImmovable)
			SetImmovable();

		UpdateState();
	}

	public void MakeUnrequired() {
		// Moveable keeps its value but does not matter while unrequired, because CanBeMoved is
		// then true.
		Required = false;

		DeactivateMoveableInRadiusIfActive();
		UpdateState();
	}

	public void SetImmovable() {
		if (!Required) throw new Exception("It makes no sense to change the movability " +
			"when the MarkerObject is not required");

		Moveable = false;

		DeactivateMoveableInRadiusIfActive();
		UpdateState();
	}

	public void SetFreelyMoveable() {

		if (!Required) throw new Exception("It makes no sense to change the movability " +
			"when the MarkerObject is not required");

		Moveable = true;

		DeactivateMoveableInRadiusIfActive();
		UpdateState();
	}

	public void SetMoveableCircle(float radius) {
		if (!Required) throw new Exception("It makes no sense to change the movability " +
			"when the MarkerObject is not required");

		Moveable = true;

		// The circle is centred on the marker's current local position, so calling this again
		// re-centres it.
		MoveableCenter = transform.localPosition;
		MoveableRadius = radius;

		// Visuals are created only when none exist, so repeated calls reuse them and just move and
		// rescale the perimeter.
		if (markerMovementCircleLegal == null && markerMovementCircleIllegal == null && markerMovementPerimeter == null) {
			if (markerMovementCircleLegalPrefab) {
				markerMovementCircleLegal = (GameObject) Instantiate(markerMovementCircleLegalPrefab,
					Vector3.zero, transform.rotation);

				markerMovementCircleLegal.transform.parent = transform;
				markerMovementCircleLegal.transform.localPosition = Vector3.zero;
				markerMovementCircleLegal.transform.localScale = new Vector3(
					markerMovementCircleRadius, markerMovementCircleLegal.transform.localScale.y,
					markerMovementCircleRadius
				);
			}

			if (markerMovementCircleIllegalPrefab) {
				markerMovementCircleIllegal = (GameObject) Instantiate(markerMovementCircleIllegalPrefab,
					Vector3.zero, transform.rotation);

				markerMovementCircleIllegal.transform.parent = transform;
				markerMovementCircleIllegal.transform.localPosition = Vector3.zero;
				markerMovementCircleIllegal.transform.localScale = new Vector3(
					markerMovementCircleRadius, markerMovementCircleIllegal.transform.localScale.y,
					markerMovementCircleRadius
				);
			}

			if (markerMovementPerimeterPrefab) {
				markerMovementPerimeter = (GameObject) Instantiate(markerMovementPerimeterPrefab,
					Vector3.zero, transform.rotation);

				// The perimeter is parented to the marker's parent, not to the marker, so it stays
				// at the centre while the marker moves.
				markerMovementPerimeter.transform.parent = transform.parent;
			}
		}

		// For example, a config radius of 0.1 and a call with radius 0.5 scale the perimeter's x
		// and z to 0.6.
		float markerMovementPerimeterDiameter = markerMovementCircleRadius + radius;

		// These visibility settings are provisional; UpdateState at the end shows the legal or
		// illegal circle according to State.
		if (markerMovementCircleLegal != null) {
			markerMovementCircleLegal.SetActive(true);
		}

		if (markerMovementCircleIllegal != null) {
			markerMovementCircleIllegal.SetActive(false);
		}

		if (markerMovementPerimeter != null) {
			markerMovementPerimeter.SetActive(true);
			markerMovementPerimeter.transform.localPosition = MoveableCenter.Value;
			markerMovementPerimeter.transform.localScale = new Vector3(
				markerMovementPerimeterDiameter, markerMovementPerimeter.transform.localScale.y,
				markerMovementPerimeterDiameter
			);
		}

		UpdateState();
	}

	private void DeactivateMoveableInRadiusIfActive() {
		if (!MoveableCenter.HasValue) return;

		// Clearing the centre makes MoveableFreely true again whenever the marker can move.
		MoveableCenter = null;

		Destroy(markerMovementCircleLegal);
		markerMovementCircleLegal = null;
		Destroy(markerMovementCircleIllegal);
		markerMovementCircleIllegal = null;
		Destroy(markerMovementPerimeter);
		markerMovementPerimeter = null;
	}

	private void UpdateState() {
		if (Detected) {
			bool isDetectedPositionLegal = CheckDetectedPositionLegality();
			bool isSnapLegal = CheckSnapLegality();

			// Recognized needs both the pose rule and, for snapping markers, the snap rule to
			// hold; either failing gives IllegalPosition.
			State = isDetectedPositionLegal && isSnapLegal ? MarkerState.Recognized : MarkerState.IllegalPosition;

			if (correctIllegalPositionHelper) {
				// The helper appears only for a disallowed pose, not for a missed snap, and not
				// while the circle visuals carry that signal.
				correctIllegalPositionHelper.SetActive(!isDetectedPositionLegal && !MoveableInRadius);
			}
		} else {
			// An undetected required marker becomes MissingButRequired, which counts as not Legal.
			State = Required ? MarkerState.MissingButRequired : MarkerState.NotFound;

			if (correctIllegalPositionHelper) {
				correctIllegalPositionHelper.SetActive(false);
			}
		}

		if (legalIndicator) {
			// The plain indicators and the circle visuals replace each other, depending on
			// MoveableInRadius.
			legalIndicator.SetActive(Legal && !MoveableInRadius);
		}

		if (illegalIndicator) {
			illegalIndicator.SetActive(!Legal && !MoveableInRadius);
		}

		if (requiredNotMovableIndicator) {
			requiredNotMovableIndicator.SetActive(Required && !CanBeMoved);
		}

		if (markerMovementCircleLegal) {
			markerMovementCircleLegal.SetActive(Legal && MoveableInRadius);
		}

		if (markerMovementCircleIllegal) {
			markerMovementCircleIllegal.SetActive(!Legal && MoveableInRadius); 
		}
	} 

	private bool CheckDetectedPositionLegality() {
		if (CanBeMoved) {
			// MoveableFreely and MoveableInRadius split CanBeMoved by whether a centre is set, so
			// exactly one of these two branches applies.
			if (MoveableFreely) {
				return true;
			} else if (MoveableInRadius) {
				// For example, with radius 0.5, a detection 0.3 from the centre is legal and one
				// 0.6 away is not.
				return GetDetectedPositionDistanceFromMovementCenter() <= MoveableRadius;
			} else throw new Exception("A marker object claims to be able to move, but none of the options fit. " +
				"There seems to be missing code here.");
		} else {
			// Immovable markers keep their transform, so this compares where the marker stands
			// with where it was detected, against the manager's position and angle limits.
			if (GetDistanceFromDetectedPosition() > arManager.MaxImmovableMarkerPositionOffset) return false;

			if (GetDistanceFromDetectedRotation() > arManager.MaxImmovableMarkerRotationOffset) return false;

			return true;
		}
	}

	private bool CheckSnapLegality() {
		// Markers that need no snapping always pass; the others pass only when the latest
		// detection snapped.
		return !SnapToOriginPlane || SnappedToOriginPlane;
	}

	private float GetDistanceFromDetectedPosition() {
		return Vector3.Distance(transform.localPosition, DetectedLocalPosition);
	}

	private float GetDistanceFromDetectedRotation() {
		return Quaternion.Angle(transform.localRotation, DetectedLocalRotation);
	}

	private float GetDetectedPositionDistanceFromMovementCenter() {
		// With no centre the distance is infinite, so no radius check can pass.
		if (!MoveableCenter.HasValue) return float.PositiveInfinity;
		return Vector3.Distance(MoveableCenter.Value, DetectedLocalPosition);
	}

	public bool CanBeMoved {
		// An unrequired marker can always move; Moveable only matters once the marker is required.
		get { return !Required || Moveable; }
	}

	public bool AlreadyAdded {
		get { return Detected || Required; }
	}

	public bool Legal {
		// NotFound counts as legal, so an unrequired marker that is simply absent shows no illegal
		// indicator.
		get { return State == MarkerState.Recognized || State == MarkerState.NotFound; }
	}

	public bool Visible {
		// True only while detected, because the two states listed are set only in the detected
		// branch of UpdateState.
		get { return State == MarkerState.IllegalPosition || State == MarkerState.Recognized; }
	}

	public bool MoveableFreely {
		get { return CanBeMoved && !MoveableCenter.HasValue; }
	}

	public bool MoveableInRadius {
		get { return CanBeMoved && MoveableCenter.HasValue; }
	}

	public void DispatchEventDetectionStarted() {
		if (EventDetectionStarted != null) {
			EventDetectionStarted(this);
		}
	}

	public void DispatchEventDetectionUpdated() {
		if (EventDetectionUpdated != null) {
			EventDetectionUpdated(this);
		}
	}

	public void DispatchEventDetectionEnded() {
		if (EventDetectionEnded != null) {
			EventDetectionEnded(this);
		}
	}

	public bool DebugShowData {
		get { return debugShowData; }
		set { debugShowData = value; }
	}

	#region debug

	/// <summary>
	/// When DebugShowData is on, draws a label above the marker's screen point showing its state,
	/// pose and movement rule.
	/// </summary>
	private void OnGUI() {
		if (!DebugShowData) return;

		string guiText = State.ToString();
		guiText += "\n" + transform.localPosition;
		guiText += "\n" + transform.localRotation;

		if (Required) {
			guiText += "\nRequired, ";

			if (Moveable) {
				guiText += "Moveable";

				if (MoveableInRadius) {
					guiText += "\nCurrent Distance: " + GetDetectedPositionDistanceFromMovementCenter();
				}
			} else {
				guiText += "Immovable:" +
					"\nDistance: " + GetDistanceFromDetectedPosition() +
					"\nAngle: " + GetDistanceFromDetectedRotation();
			}
		}

		if (SnapToOriginPlane) {
			if (SnappedToOriginPlane) {
				guiText += "\n[x] Snapped";
			} else {
				guiText += "\n[ ] Snapped";
			}
		}

		guiText += "\nMarker: " + MarkerModelPair.MarkerPattern.name;

		if (guiText.Length == 0) return;

		Vector3 worldPosition = transform.position;
		Vector3 viewportPosition = Camera.main.WorldToViewportPoint(worldPosition);

		// Points outside the viewport or behind the camera get no label.
		if (viewportPosition.x < 0 || viewportPosition.x > 1) return;
		if (viewportPosition.y < 0 || viewportPosition.y > 1) return;
		if (viewportPosition.z < 0) return;

		GUI.skin = null;

		Vector2 screenPosition = Camera.main.WorldToScreenPoint(worldPosition);
		// Screen coordinates count y from the bottom and GUI coordinates from the top, so y is
		// flipped before the point goes through flipCamera.TransformScreenPosition.
		screenPosition.y = Screen.height - screenPosition.y;
		screenPosition = flipCamera.TransformScreenPosition(screenPosition);
		screenPosition.y -= 40;

		Vector2 guiSize = GUI.skin.box.CalcSize(new GUIContent(guiText));
		// The box is centred horizontally with its bottom edge 40 pixels above the marker's point.
		Rect boxRect = new Rect(screenPosition.x - (guiSize.x / 2), screenPosition.y - guiSize.y, guiSize.x, guiSize.y);

		GUI.skin.box.alignment = TextAnchor.MiddleCenter;
		GUI.Box(boxRect, guiText);
	}
	#endregion
	
}
