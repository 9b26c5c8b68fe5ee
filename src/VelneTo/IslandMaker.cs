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

		public int placementAttempts = 30;

		void Start() {
			RemoveAllChildren(transform);
		}

		/// <summary>
		/// Rebuilds the island under this object: island layers until every location has a spot,
		/// then one rock per island layer. Returns one anchor per location, in the order of
		/// island.locations, each a location spot under its layer's SpriteRenderer. bounds holds the
		/// island centre and every placed sprite.
		/// </summary>
		public List<Transform> MakeIsland(Island island, out Bounds bounds) {
			RemoveAllChildren(transform);

			List<Transform> anchors = new List<Transform>();
			List<Transform> tops = new List<Transform>();
			// The island stands at this object's depth, its base line VerticalIslandCenter pixels
			// up the screen.
			float depth = transform.position.z - Camera.main.transform.position.z;
			Vector3 center = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width / 2f, VerticalIslandCenter, depth));
			bounds = new Bounds(center, Vector3.zero);

			int layerCount = 0;
			while (anchors.Count < island.locations.Length) {
				IslandLayer layer = PlaceLayer(islandPrefabs, center, depth, tops, true);
				for (int i = 0; i < layer.locationSpots.Length && anchors.Count < island.locations.Length; i++) {
					anchors.Add(layer.locationSpots[i]);
				}
				bounds.Encapsulate(layer.spriteRenderer.bounds);
				layerCount++;
			}

			for (int i = 0; i < layerCount && rockPrefabs.Length > 0; i++) {
				IslandLayer rock = PlaceLayer(rockPrefabs, center, depth, tops, false);
				if (rock) {
					bounds.Encapsulate(rock.spriteRenderer.bounds);
				}
			}

			return anchors;
		}

		/// <summary>
		/// Puts a random prefab's middle on the island's base line, at the centre while no top is
		/// placed, else at a random x inside the side margins, until its top passes VerifyPosition.
		/// After placementAttempts failures an island layer keeps its last spot (force) and a rock
		/// is dropped (null). An accepted layer's top joins tops, and its sprite gets a sorting
		/// order in the prefab's [minLayer, maxLayer) range.
		/// </summary>
		IslandLayer PlaceLayer(IslandLayer[] prefabs, Vector3 center, float depth, List<Transform> tops, bool force) {
			IslandLayer layer = Instantiate(prefabs[Random.Range(0, prefabs.Length)], transform);
			bool placed = false;
			for (int attempt = 0; attempt < placementAttempts && !placed; attempt++) {
				Vector3 spot = center;
				if (tops.Count > 0) {
					spot = Camera.main.ScreenToWorldPoint(new Vector3(Random.Range(viewportMarginX, 1 - viewportMarginX) * Screen.width, VerticalIslandCenter, depth));
				}
				layer.transform.position += spot - layer.middle.position;
				placed = VerifyPosition(layer.top.position, tops);
			}

			if (!placed && !force) {
				layer.transform.SetParent(null);
				Destroy(layer.gameObject);
				return null;
			}

			tops.Add(layer.top);
			layer.spriteRenderer.sortingOrder = Random.Range(layer.minLayer, layer.maxLayer);
			return layer;
		}

		/// <summary>
		/// The candidate must keep its distance from every earlier transform still alive, and pass
		/// the viewport checks even when there is none.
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
