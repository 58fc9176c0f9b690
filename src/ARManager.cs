/*
 * Runs the AR tracking. A coroutine gets webcam permission where web security requires it, then
 * creates the webcam texture and the NyARToolkit marker system. It registers the origin marker and
 * one marker per MarkerModelPair, puts each model under the origin object, and runs the callbacks
 * queued through CallWhenInitialized. Each frame after that, Update pulls a camera frame, updates
 * the marker system and poses the origin object from the origin marker. While the origin is found,
 * it calls UpdateMarkers, which places each model relative to the origin, may snap it onto the
 * origin plane, and raises detection start, update or end events both here and on the
 * MarkerObject. EventBeforeUpdate and EventAfterUpdate bracket that frame work.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NyARToolkitCS = jp.nyatla.nyartoolkit.cs;
using NyARUnityUtils;

public class ARManager : MonoBehaviour {
	#region Configuration data
	[SerializeField]
	int cameraResolutionWidth = 640; // Webcam resolution (width)
	[SerializeField]
	int cameraResolutionHeight = 480; // Webcam resolution (height)
	[SerializeField]
	int cameraFramerate = 30; // Webcam framerate
	[SerializeField]
	GameObject backgroundPanel;
	/// <summary>
	/// The origin marker is registered with this value alone as its size; every other marker uses
	/// MarkerSize times this value, e.g. 1.5 × 2 = 3.
	/// </summary>
	[SerializeField]
	int markerSizeMultiplier = 2; // The higher the better quality
	[SerializeField]
	int markerResolution = 16; // A number between 16 and 64 (16, 32 or 48)
	[SerializeField]
	int markerEdgePercentage = 25; // A number between 0 and 100
	[SerializeField]
	Camera mainCamera;
	[SerializeField]
	MarkerModelPair[] markerModelPairs;
	[SerializeField]
	TextAsset originMarkerPattern;
	[SerializeField]
	GameObject originPlanePrefab;
	[SerializeField]
	bool drawOriginPlane;
	/// <summary>
	/// A marker snaps only when the absolute value of its local height is at most this distance;
	/// zero or less turns the height check off.
	/// </summary>
	[SerializeField]
	float markerSnapToOriginPlaneMaxHeightDistance = 1.0f;
	/// <summary>
	/// This limit applies to the larger of the x and z tilt; zero or less turns the check off.
	/// </summary>
	[SerializeField]
	float markerSnapToOriginPlaneMaxTiltAngle = 5.0f;
	[SerializeField]
	MarkerObjectConfigDataPackage markerObjectConfigDataPackage;
	[SerializeField]
	float maxImmovableMarkerPositionOffset = 0.2f;
	[SerializeField]
	float maxImmovableMarkerRotationOffset = 2.0f;
	[SerializeField]
	float movementDetectionBorder = 0.10f;
	[SerializeField]
	bool debugOutputNotSnappedInfo = false;
	[SerializeField]
	bool withoutOriginMarkerHideOriginMarkerObject = true;
	#endregion

	#region State data
	NyARUnityMarkerSystem markerSystem;
	NyARUnityWebCam webCam;
	int originMarkerId;
	/// <summary>
	/// While UpdateOriginMarker is true this is the marker system's own matrix; when it is false it
	/// is a frozen copy. GetPositionOnOriginMarkerPlane unprojects through it.
	/// </summary>
	NyARToolkitCS.core.NyARDoubleMatrix44 originMarkerMatrix;
	GameObject originMarkerObject;
	GameObject originPlaneObject;
	/// <summary>
	/// Holds the raw origin pose before CorrectAlignment; projected plane points are turned back
	/// into world space through it.
	/// </summary>
	Transform originMarkerTransformUnrotated;
	/// <summary>
	/// Keyed by the id addARMarker returned for each pair's pattern.
	/// </summary>
	Dictionary<int, MarkerObject> markerObjects;
	/// <summary>
	/// This scratch transform is a child of the origin object, so each marker's global pose written
	/// into it can be read as position and rotation relative to the origin.
	/// </summary>
	Transform temporaryTransform;
	bool updateOriginMarker;
	#endregion

	#region Events
	public delegate void InitializationComplete();
	/// <summary>
	/// This event is private and only filled through CallWhenInitialized; it is cleared after it
	/// fires once.
	/// </summary>
	event InitializationComplete EventInitializationComplete;
	public delegate void BeforeUpdate();
	public event BeforeUpdate EventBeforeUpdate;
	public delegate void AfterUpdate();
	public event AfterUpdate EventAfterUpdate;
	public delegate void DetectionChange(MarkerObject markerObject);
	public event DetectionChange EventDetectionStarted;
	public event DetectionChange EventDetectionUpdated;
	public event DetectionChange EventDetectionEnded;
	/// <summary>
	/// In UpdateMarkers, returning false for a new recognition makes that marker count as not
	/// detected this frame. Returning false for an update skips the marker entirely, with no
	/// events.
	/// </summary>
	public delegate bool AcknowledgeNewRecognition(MarkerObject markerObject);
	public AcknowledgeNewRecognition DelegateAcknowledgeNewRecognition = null;
	public delegate bool AcknowledgeUpdate(MarkerObject markerObject);
	public AcknowledgeNewRecognition DelegateAcknowledgeUpdate = null;
	#endregion

	#region Accessors
	public GameObject OriginMarkerObject {
		get { return originMarkerObject; }
	}
	public bool OriginMarkerFound { get; private set; }
	public bool AllMarkersLegal { get; private set; }
	public Camera MainCamera {
		get { return mainCamera; }
	}
	public MarkerObjectConfigDataPackage MarkerObjectConfigData {
		get { return markerObjectConfigDataPackage; }
	}
	public float MaxImmovableMarkerPositionOffset {
		get { return maxImmovableMarkerPositionOffset; }
	}
	public float MaxImmovableMarkerRotationOffset {
		get { return maxImmovableMarkerRotationOffset; }
	}
	public float MovementDetectionBorder {
		get { return movementDetectionBorder; }
	}
	public bool Initialized { get; protected set; }
	public bool DeniedWebcam { get; protected set; }
	#endregion

	#region MonoBehaviour methods
	void Awake() {
		Initialized = false;
		DeniedWebcam = false;
	}

	void Start() {
		StartCoroutine(InitializeARManager());
	}

	IEnumerator InitializeARManager() {
		// The coroutine can be started again from Update while the webcam is refused, so it stops
		// if a run has already finished.
		if (Initialized)
			yield break;

		if (Application.webSecurityEnabled) {
			// Authorization for webcam requests
			// Must be done in this coroutine instead of Awake()
			yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
			if (!Application.HasUserAuthorization(UserAuthorization.WebCam)) {
				// This flag drives the OnGUI message and lets a click in Update start the request
				// again.
				DeniedWebcam = true;
				yield break;
			} else {
				DeniedWebcam = false;
			}
		}
		// There is no yield between here and setting Initialized, so the first run to pass this
		// check finishes before any other resumes.
		if (Initialized)
			yield break;

		temporaryTransform = new GameObject("Temporary").transform;
		originMarkerTransformUnrotated = new GameObject("Temporary").transform;

		// Check for webcams
		WebCamDevice[] devices = WebCamTexture.devices;
		if (devices.Length > 0) {
			// Create webcam texture
			WebCamTexture webCamTexture = new WebCamTexture(cameraResolutionWidth,
			                                                cameraResolutionHeight,
			                                                cameraFramerate);
			webCam = new NyARUnityWebCam(webCamTexture);

			// Initialize the marker system
			NyARToolkitCS.markersystem.NyARMarkerSystemConfig config = new NyARToolkitCS.markersystem.NyARMarkerSystemConfig(
				webCamTexture.requestedWidth, webCamTexture.requestedHeight);
			// The config uses the requested size, which is the configured resolution.
			markerSystem = new NyARUnityMarkerSystem(config);

			markerObjects = new Dictionary<int, MarkerObject>();

			// Add markers
			// Origin marker
			originMarkerId = markerSystem.addARMarker(
				new System.IO.StreamReader(new System.IO.MemoryStream(originMarkerPattern.bytes)),
				markerResolution, markerEdgePercentage, markerSizeMultiplier);

			string originMarkerName = "OriginMarker";
			string originPlaneName = "OriginPlane";
			originMarkerObject = new GameObject(originMarkerName);

			// Create origin plane
			if (originPlanePrefab != null) {
				originPlaneObject = (GameObject)Instantiate(originPlanePrefab);
				originPlaneObject.name = originPlaneName;
				originPlaneObject.transform.parent = originMarkerObject.transform;
				originPlaneObject.transform.position = Vector3.zero;
				originPlaneObject.transform.localScale = new Vector3(100.0f, 100.0f, 100.0f);
			}

			// Object to save the unmodified transformation to
			temporaryTransform.parent = originMarkerObject.transform;

			// Other markers
			foreach (MarkerModelPair markerModelPair in markerModelPairs) {
				// Add marker
				int markerId = markerSystem.addARMarker(
					new System.IO.StreamReader(new System.IO.MemoryStream(markerModelPair.MarkerPattern.bytes)),
					markerResolution, markerEdgePercentage, markerModelPair.MarkerSize * markerSizeMultiplier);

				// Add model
				MarkerObject markerObject = (MarkerObject)Instantiate(markerModelPair.ModelPrefab);
				// Every model hangs under the origin object, so moving or hiding the origin object
				// moves or hides all of them.
				markerObject.transform.parent = originMarkerObject.transform;
				markerObject.MarkerModelPair = markerModelPair;
				markerObjects[markerId] = markerObject;
			}

			// Set background to webcam
			backgroundPanel.renderer.material.mainTexture = webCamTexture;
			// The marker system places the background panel to match the camera view.
			markerSystem.setARBackgroundTransform(backgroundPanel.transform);

			// Calibrate main camera
			markerSystem.setARCameraProjection(mainCamera);
		} else {
			Debug.LogError("No Webcam.");
			yield break;
		}

		// Begin updating the origin marker
		UpdateOriginMarker = true;
		originMarkerMatrix = markerSystem.getMarkerMatrix(originMarkerId);
		// OriginMarkerFound starts false, so no marker is updated until the origin marker has been
		// seen.
		OriginMarkerFound = false;

		// Start webcam
		webCam.start();

		// Initialized is set before the callbacks run, so a callback that calls
		// CallWhenInitialized runs at once instead of being queued and lost.
		Initialized = true;

		if (EventInitializationComplete != null) {
			EventInitializationComplete();
			EventInitializationComplete = null;
		}
	}

	void Update() {
		if (!Initialized) {
			// While the webcam is refused, a click restarts authorization, as the OnGUI prompt
			// says.
			if (DeniedWebcam && Input.GetMouseButtonDown(0))
				StartCoroutine(InitializeARManager());
			return;
		}

		// Update webcam texture
		webCam.update();

		// Update AR markers
		markerSystem.update(webCam);

		// This fires after the new frame is analysed but before any transform changes.
		// AllMarkersLegal is reset here each frame and stays true in frames where the origin is
		// not found.
		if (EventBeforeUpdate != null)
			EventBeforeUpdate();

		// Check if all markers are placed correctly
		AllMarkersLegal = true;

		// OriginPlane visiblity
		if (originPlaneObject)
			originPlaneObject.renderer.enabled = drawOriginPlane;

		// Update origin marker transformation
		if (UpdateOriginMarker) {
			if (markerSystem.isExistMarker(originMarkerId)) {
				// Origin marker found
				if (!OriginMarkerFound&& withoutOriginMarkerHideOriginMarkerObject) {
					// The object is activated only when the origin marker reappears, so the models
					// show again along with it.
					originMarkerObject.SetActive(true);
				}
				OriginMarkerFound = true;
				
				// Set unrotated transform
				markerSystem.setMarkerTransformGlobal(originMarkerId, originMarkerTransformUnrotated);
				// Copy transform to acutal object and rotate afterwards
				originMarkerObject.transform.CopyPositionAndRotationFrom(originMarkerTransformUnrotated);
				// Only the visible object gets the alignment correction; the unrotated copy keeps
				// the raw pose for projection.
				originMarkerObject.transform.CorrectAlignment();
			} else {
				// Origin marker not found
				if (OriginMarkerFound&& withoutOriginMarkerHideOriginMarkerObject) {
					// Hiding the origin object hides every model under it while the origin is
					// missing.
					originMarkerObject.SetActive(false);
				}
				OriginMarkerFound = false;
			}
		}

		// Update markers, only possible if the origin marker was found
		if (OriginMarkerFound)
			UpdateMarkers();

		if (EventAfterUpdate != null)
			EventAfterUpdate();
	}

	void UpdateMarkers() {
		foreach (KeyValuePair<int, MarkerObject> pair in markerObjects) {
			int markerId = pair.Key;
			MarkerObject markerObject = pair.Value;
			bool wasDetected = markerObject.Detected;
			bool isExisting = markerSystem.isExistMarker(markerId);
			
			bool recognitionAccepted = true;
			bool updateAccepted = true;
			
			// Check with other scripts if it's okay to update marker
			if (isExisting && !markerObject.AlreadyAdded) {
				if (DelegateAcknowledgeNewRecognition != null)
					recognitionAccepted = DelegateAcknowledgeNewRecognition(markerObject);
			} else if (DelegateAcknowledgeUpdate != null) {
				updateAccepted = DelegateAcknowledgeUpdate(markerObject);
			}

			// Skip if not allowed to be updated
			if (!updateAccepted)
				continue;

			// Marker exits
			if (isExisting && recognitionAccepted) {
				// Get local transformation of marker
				markerSystem.setMarkerTransformGlobal(markerId, temporaryTransform);
				// Because the transform is a child of the origin object, its local values now give
				// the pose relative to the origin.
				temporaryTransform.CorrectAlignment();
				

				// Snap marker to origin plane if necessary
				bool snappedToOriginPlane = false;
				if (markerObject.SnapToOriginPlane) {
					// Check height
					bool canBeSnappedHeight = true;
					float distanceHeight = 0.0f;
					if (markerSnapToOriginPlaneMaxHeightDistance > 0.0f) {
						// For example, a local y of -0.4 passes the default limit of 1.0.
						distanceHeight = System.Math.Abs(temporaryTransform.localPosition.y);
						canBeSnappedHeight = distanceHeight <= markerSnapToOriginPlaneMaxHeightDistance;
					}

					// Check angle
					bool canBeSnappedAngle = true;
					float tiltAngle = 0.0f;
					if (markerSnapToOriginPlaneMaxTiltAngle > 0.0f) {
						Vector3 xAxisRotated = temporaryTransform.localRotation.eulerAngles;
						xAxisRotated.y = 0.0f;
						// DeltaAngle maps 358 degrees to 2 degrees. So x = 358 and z = 3 give a
						// tilt of 3, which passes the default limit of 5.
						tiltAngle = System.Math.Max(Mathf.Abs(Mathf.DeltaAngle(xAxisRotated.x, 0.0f)),
						                           Mathf.Abs(Mathf.DeltaAngle(xAxisRotated.z, 0.0f)));
						canBeSnappedAngle = tiltAngle <= markerSnapToOriginPlaneMaxTiltAngle;
					}

					// Snap to origin plane
					if (canBeSnappedHeight && canBeSnappedAngle) {
						Vector3 newPosition = GetPositionOnOriginMarkerPlane(temporaryTransform.position);
						temporaryTransform.position = newPosition;
						// Only the y and w quaternion parts are kept, which leaves a turn about
						// the origin's up axis and drops the tilt.
						temporaryTransform.localRotation = new Quaternion(0.0f,
						                                                         temporaryTransform.localRotation.y, 0.0f,
						                                                         temporaryTransform.localRotation.w);
						snappedToOriginPlane = true;
					} else if (debugOutputNotSnappedInfo) {
						Debug.Log("Not snapped: \"" + markerObject.name + "\" (DistanceHeight: " +
						          distanceHeight + " / Tilt: " + tiltAngle + ")");
					}
				}

				// Call update function
				markerObject.DetectedUpdate(
					temporaryTransform,
					snappedToOriginPlane);
			} else {
				// Marker was not detected
				markerObject.NotDetectedUpdate();
			}

			// Check if there was a change
			if (markerObject.Detected != wasDetected) {
				if (markerObject.Detected) {
					// Marker was detected
					if (EventDetectionStarted != null)
						EventDetectionStarted(markerObject);
					markerObject.DispatchEventDetectionStarted();
				} else {
					// Marker wasn't detected
					if (EventDetectionEnded != null)
						EventDetectionEnded(markerObject);
					markerObject.DispatchEventDetectionEnded();
				}
			} else {
				// No change
				if (markerObject.Detected) {
					if (EventDetectionUpdated != null)
						EventDetectionUpdated(markerObject);
					markerObject.DispatchEventDetectionUpdated();
				}
			}

			// A single illegal marker clears the flag for the whole frame.
			if (!markerObject.Legal)
				AllMarkersLegal = false;
		}
	}

	/// <summary>
	/// The viewport point runs 0 to 1 from the bottom left and is turned into webcam pixels with y
	/// from the top. For example, (0.5, 0.25) at 640×480 becomes (320, 360). That pixel is
	/// unprojected onto the origin marker's plane and mapped to world space through the unrotated
	/// origin transform.
	/// </summary>
	Vector3 GetPositionOnOriginMarkerPlane(Vector3 worldPosition) {
		Vector3 viewportPosition = mainCamera.WorldToViewportPoint(worldPosition);
		viewportPosition.x = viewportPosition.x * cameraResolutionWidth;
		viewportPosition.y = (1.0f - viewportPosition.y) * cameraResolutionHeight;
		GetMarkerPlanePos(originMarkerMatrix, (int) viewportPosition.x, (int) viewportPosition.y, ref viewportPosition);
		return originMarkerTransformUnrotated.TransformPoint(viewportPosition);
	}

	public void GetMarkerPlanePos(NyARToolkitCS.core.NyARDoubleMatrix44 markerMatrix, int i_x, int i_y, ref Vector3 i_out) {
		NyARToolkitCS.core.NyARDoublePoint3d ret = new NyARToolkitCS.core.NyARDoublePoint3d();

		// ret receives the point where the ray through pixel (i_x, i_y) meets the plane of
		// markerMatrix.
		markerSystem.getFrustum().unProjectOnMatrix(i_x, i_y, markerMatrix, ret);

		i_out.x = -(float)ret.x;
		i_out.y = (float)ret.y;
		i_out.z = (float)ret.z;
	}

	/// <summary>
	/// Setting true links back to the marker system's live matrix. Setting false freezes a copy and
	/// forces OriginMarkerFound true, so markers keep updating against a fixed origin.
	/// </summary>
	public bool UpdateOriginMarker {
		get { return updateOriginMarker; }
		set {
			if (updateOriginMarker == value) // whether it is already equal
				return;
			updateOriginMarker = value;
			if (updateOriginMarker) {
				originMarkerMatrix = markerSystem.getMarkerMatrix(originMarkerId);
			} else {
				// Stop updating transform:
				// Create new matrix, as the matrix may get replaced
				originMarkerMatrix = NyARUnityHelper.Copy(originMarkerMatrix);
				OriginMarkerFound = true;
			}
		}
	}
	#endregion

	#region Webcam access
	void OnGUI() {
		if (DeniedWebcam) {
			string str = "Sorry, you can't play this game without using your webcam.\n" +
				"Click anywhere to start the authorization process again.";

			// The box is sized to its text and centred on the screen; the alignment is set on the
			// shared skin.
			Vector2 guiSize = GUI.skin.box.CalcSize(new GUIContent(str));
			Rect rect = new Rect(
				Screen.width / 2f - guiSize.x / 2f,
				Screen.height / 2f - guiSize.y / 2f,
				guiSize.x, guiSize.y);
			GUI.skin.box.alignment = TextAnchor.MiddleCenter;
			GUI.Box(rect, str);
		}
	}
	#endregion
	
	#region Data structs
	[System.Serializable]
	public class MarkerModelPair {
		public MarkerObject ModelPrefab;
		public TextAsset MarkerPattern;
		public float MarkerSize = 1f;
	}
	
	[System.Serializable]
	public class MarkerObjectConfigDataPackage {
		public GameObject legalMarkerIndictatorPrefab;
		public GameObject illegalMarkerIndictatorPrefab;
		public GameObject requiredNotMovableIndicatorPrefab;
		public GameObject correctIllegalPositionHelperPrefab;
		public GameObject markerMovementCircleLegalPrefab;
		public GameObject markerMovementCircleIllegalPrefab;
		public GameObject markerMovementPerimeterPrefab;
		public float markerMovementCircleRadius = 1.05f;
	}
	#endregion
	
	/// <summary>
	/// The dictionary exists only after initialization; ARConsoleManager reads this from its
	/// CallWhenInitialized callback.
	/// </summary>
	public IEnumerable<MarkerObject> MarkerObjects {
		get { return markerObjects.Values; }
	}
	
	public string GetDebugString() {
		// The result is empty when the origin is found and all markers are legal.
		string output = string.Empty;
		
		if (!OriginMarkerFound)
			output += "Coordinate Origin Marker not found\n";
		
		if (!AllMarkersLegal)
			output += "Not all markers are legally placed\n";
		
		return output;
	}
	
	/// <summary>
	/// A callback registered before initialization is queued and runs exactly once; one registered
	/// after runs immediately.
	/// </summary>
	public void CallWhenInitialized(InitializationComplete method) {
		if (Initialized) {
			// Already Initialized
			method();
		} else {
			// Add to event
			EventInitializationComplete += method;
		}
	}
	
	#region Utility methods
	public static ARManager FindInstance() {
		return UnityHelper.FindFirstActiveInstance<ARManager>();
	}
	#endregion
}
