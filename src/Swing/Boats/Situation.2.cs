using UnityEngine;

namespace Swing.Boats {
	public class Situation : MonoBehaviour {
		public string description;

		public ResourceChange[] resourceChanges;
		public StatChange[] statChanges;

		public bool useChoice;

		public PlayerChoice choice;
		public bool useTest;
		public Test test;

		/// <summary>
		/// Only tests are affected; each test option reshuffles its own blur.
		/// </summary>
		public void ShuffleBlur() {
			if (!useTest) return;
			foreach (TestOption option in test.testOptions) {
				option.ShuffleBlur();
			}
		}
	}

}
