using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VelneTo {
	public class IslandMaker : MonoBehaviour {
		public IslandLayer[] islandPrefabs;
		public IslandLayer[] rockPrefabs;

		public CanvasScaler canvasScaler;

		/// <summary>
		/// Converts reference-resolution units to pixels. For example, 500 with a 1920 reference on
		/// a 960-wide screen gives 250 px.
		/// </summary>
		float VerticalIslandCenter {
			get { return verticalIslandCenter * Screen.width / canvasScaler.referenceResolution.x; }
		}

		public float verticalIslandCenter = 500f;

		float MinTopHeight {
			get { return minTopHeight * Screen.width / canvasScaler.referenceResolution.x; }
		}

		public float minTopHeight = 600f;

		public float minTopDistanceX = 5f;
		public float minTopDistanceY = 2f;

		public float viewportMarginX = 0.1f;
		public float viewportMarginY = 0.25f;

		void Start() {
			RemoveAllChildren(transform);
		}

		/// <summary>
		/// With no earlier transforms, the candidate is accepted without the viewport checks.
		/// </summary>
		bool VerifyPosition(Vector3 pos, List<Transform> previousPos) {
			for (int i = 0; i < previousPos.Count; i++) {
				if (!previousPos[i])
					continue;
				// Compared in reference-resolution units, so minTopDistance values are independent
				// of screen size.
				var otherPos = Camera.main.WorldToScreenPoint(previousPos[i].position) * (canvasScaler.referenceResolution.x / Screen.width);
				var candidatePos = Camera.main.WorldToScreenPoint(pos) * (canvasScaler.referenceResolution.x / Screen.width);

				if (Mathf.Abs(otherPos.x - candidatePos.x) < minTopDistanceX
					&& Mathf.Abs(otherPos.y - candidatePos.y) < minTopDistanceY) {
					return false;
				}

				// Rejects positions outside the side margins, below the bottom margin, behind the
				// camera, or under MinTopHeight in pixels.
				var v = Camera.main.WorldToViewportPoint(pos);
				if (v.x < viewportMarginX
					|| v.x > (1-viewportMarginX)
					|| v.y < viewportMarginY
					|| v.z < 0
					|| Camera.main.WorldToScreenPoint(pos).y < MinTopHeight) {
					// hors champs
					return false;
				}

			}

			return true;
		}

		/// <summary>
		/// Destroy is deferred, so detaching first is what makes childCount drop and ends the loop.
		/// </summary>
		void RemoveAllChildren(Transform t) {
			while (t.childCount > 0) {
				GameObject child = t.GetChild(0).gameObject;
				child.transform.SetParent(null);
				Destroy(child);
			}
		}
	}
}
