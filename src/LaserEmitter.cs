/*
 * Traces laser beams from a list of local start rays through the physics scene and draws them with
 * pooled line renderers. EmitLaser turns each LaserData into a world-space child of a dummy root
 * thread. CalculateLaserThread then steps every thread by raycasting, letting hit entities end or
 * extend it, and DrawLaserThread walks the same tree to set up one renderer per thread. Renderers
 * are created on demand and reused across calls by tree order, and the surplus is hidden. Awake
 * must run before any other call, since it creates the lists and fetches the GameManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class LaserEmitter : MonoBehaviour, ILaserEmitter {

	[SerializeField]
	private LineRenderer lineRendererPrefab;

	private GameManager gameManager;
	private List<LineRenderer> lineRendererList;

	public class LaserData {
		public Vector3 LocalPosition;
		public Vector3 LocalDirection;
		public float Power;
		public FlexibleColor Color;

		public LaserData()
			: this(Vector3.zero, Vector3.forward, 1, FlexibleColor.ABC) {
		}

		public LaserData(Vector3 localPosition, Vector3 localDirection, float power = 1,
			FlexibleColor color = FlexibleColor.ABC) {
			LocalPosition = localPosition;
			LocalDirection = localDirection;
			Power = power;
			Color = color;
		}
	}

	public List<LaserData> LaserDataList { get; private set; }

	private void Awake() {
		LaserDataList = new List<LaserData>();

		gameManager = GameManager.FindInstance();
		lineRendererList = new List<LineRenderer>();
	}

	public void EmitLaser() {
		// With no rays nothing is traced or drawn, so renderers from an earlier emit stay as they
		// were.
		if (LaserDataList.Count == 0) return;

		// The root only groups the rays, so one tree and one step budget cover them all; with zero
		// power its own renderer gets zero width.
		LaserThread rootThread = new LaserThread(Vector3.zero, Vector3.zero, 0, FlexibleColor.ABC, null);

		foreach (LaserData laserData in LaserDataList) {
			LaserThread childThread = new LaserThread(
				transform.TransformPoint(laserData.LocalPosition),
				transform.TransformDirection(laserData.LocalDirection),
				laserData.Power, laserData.Color, null);

			rootThread.AddThread(childThread);
		}

		UpdateLaserThread(rootThread);
	}

	public void UpdateLaserThread(LaserThread laserThread) {
		// One budget of 100 steps is shared by the whole tree, so a long branch can leave later
		// branches untraced.
		int remainingHardLimit = 100;

		CalculateLaserThread(laserThread, ref remainingHardLimit);
		DrawLaserThread(laserThread);
	}

	private void CalculateLaserThread(LaserThread laserThread, ref int hardLimit) {
		while (true) {
			// The counter keeps falling below zero on later calls, so the error is logged only
			// once, when it first reaches -1 on the 101st step.
			if (--hardLimit < 0) {
				if (hardLimit == -1) {
					Debug.LogError("Reached hard limit for calculating laser thread; aborting.");
				}
				return;
			}

			RaycastHit[] hits = Physics.RaycastAll(laserThread.CurrentPosition, laserThread.CurrentDirection);

			// RaycastAll returns hits in no set order, so they are sorted nearest first to let the
			// closest blocking entity win.
			System.Array.Sort(hits, delegate (RaycastHit hit1, RaycastHit hit2) {
				return hit1.distance.CompareTo(hit2.distance);
			});

			bool stopped = false;
			foreach (RaycastHit hit in hits) {
				Transform parentTransform = hit.transform;

				Entity entity = null;
				// Colliders may sit on child objects, so the walk climbs parents until the first
				// Entity is found; hits with none are skipped.
				while (entity == null && parentTransform != null) {
					entity = parentTransform.GetComponent<Entity>();
					parentTransform = parentTransform.parent;
				}

				if (entity == null) continue;

				if (laserThread.CheckIfShouldBeIgnored(hit.transform, entity)) continue;

				// The assignment records whether this receiver stopped the beam, which also
				// decides the 100-unit fallback below.
				if (stopped = entity.LaserHit(laserThread, hit)) break;
			}

			// A beam that nothing hit, or no hit stopped, carries on 100 units and ends there.
			if (!stopped) laserThread.AddPosition(laserThread.CurrentPosition + laserThread.CurrentDirection * 100, Vector3.zero);

			// A step that leaves a non-zero direction makes the loop raycast again from the new
			// position; a zero direction, as set by the fallback and by BlockLaser, ends it.
			if (laserThread.CurrentDirection.sqrMagnitude == 0) break;
		}

		// Children are traced only after their parent finishes, so threads added during its steps
		// are all included.
		foreach (LaserThread nextThread in laserThread.NextThreads) {
			CalculateLaserThread(nextThread, ref hardLimit);
		}
	}

	private void DrawLaserThread(LaserThread laserThread) {
		int lastUsedLaserThreadRendererIndex = 0;
		DrawSingleLaserThread(laserThread, ref lastUsedLaserThreadRendererIndex);
		HideUnusedLineRenderers(lastUsedLaserThreadRendererIndex);
	}

	private void DrawSingleLaserThread(LaserThread laserThread, ref int startRendererIndex) {
		// The post-increment hands out indices in depth-first pre-order. For example, a root with
		// two leaf children uses 0, 1 and 2, and leaves the counter at 3 for
		// HideUnusedLineRenderers.
		int currentLaserRendererIndex = startRendererIndex++;
		LineRenderer laserRenderer = GetOrCreateLineRenderer(currentLaserRendererIndex);

		Color laserColor = gameManager.GetColor(laserThread.Color);
		// Width is Power × 0.1 × the manager's multiplier; for example, power 1 with multiplier 2
		// gives 0.2.
		float laserWidth = laserThread.Thickness * gameManager.LaserRenderStrengthMultiplier;

		laserRenderer.material.color = laserColor;
		laserRenderer.SetColors(laserColor, laserColor);

		laserRenderer.SetWidth(laserWidth, laserWidth);

		laserRenderer.SetVertexCount(laserThread.Positions.Count);
		// The renderer sits at the thread's last point facing its first, and every point is stored
		// in its local space, so a particle system on the same object plays where the beam ends.
		laserRenderer.transform.position = laserThread.CurrentPosition;
		laserRenderer.transform.LookAt(laserThread.Positions[0]);

		int i = 0;
		foreach (Vector3 position in laserThread.Positions) {
			laserRenderer.SetPosition(i++, laserRenderer.transform.InverseTransformPoint(position));
		}

		foreach (LaserThread child in laserThread.NextThreads) {
			DrawSingleLaserThread(child, ref startRendererIndex);
		}

		// particle

		ParticleSystem particle = laserRenderer.particleSystem;
		// Only threads without children show the end particle; threads that split stop theirs.
		bool isDirectEnd = laserThread.NextThreads.Count == 0;
		if (isDirectEnd) {
			particle.startColor = laserColor;
			if (!particle.isPlaying) {
				particle.Play();
			}
		} else {
			if (particle.isPlaying) {
				particle.Stop();
			}
		}
	}

	private LineRenderer GetOrCreateLineRenderer(int index) {
		// Grows the pool until the index exists, parenting each new instance to the emitter with
		// an identity local transform. Reused renderers are re-enabled because an earlier draw may
		// have hidden them.
		while (lineRendererList.Count <= index) {
			GameObject gameObject = (GameObject) Instantiate(lineRendererPrefab.gameObject);
			gameObject.name = "Laser Thread Renderer #" + lineRendererList.Count;
			gameObject.transform.parent = transform;
			gameObject.transform.localPosition = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.identity;
			gameObject.transform.localScale = Vector3.one;

			LineRenderer lineRenderer = gameObject.GetComponent<LineRenderer>();
			lineRendererList.Add(lineRenderer);
		}

		LineRenderer result = lineRendererList[index];
		result.enabled = true;
		return result;
	}

	private void HideUnusedLineRenderers(int firstUnusedIndex) {
		for (int i = firstUnusedIndex; i < lineRendererList.Count; i++) {
			LineRenderer lineRenderer = lineRendererList[i];

			lineRenderer.enabled = false;
			lineRenderer.particleSystem.Stop();
		}
	}

	public void Clear() {
		// Empties the rays and hides every renderer, but keeps the pooled instances for later
		// emits.
		LaserDataList.Clear();
		HideUnusedLineRenderers(0);
	}

}
