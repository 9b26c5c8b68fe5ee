/*
 * Places the camera on a path between two stored points: Approach moves from wideShot to gameShot
 * as t goes from 0 to 1, Leave slides from gameShot to 50 units along +X, and the context-menu
 * entries snap to either shot.
 */
using UnityEngine;

namespace VelneTo
{
    public class BoatsCamera : MonoBehaviour
    {
        public Vector3 wideShot;
        public Vector3 gameShot;

        private void Start()
        {

        }

        public void Approach(float t)
        {
            transform.position = Vector3.Lerp(wideShot, gameShot, t);
        }

        public void Leave(float t)
        {
            transform.position = Vector3.Lerp(gameShot, gameShot + Vector3.right * 50f, t);
        }

        [ContextMenu("WideShot")]
        public void SetWideShot()
        {
            transform.position = wideShot;
        }

        [ContextMenu("GameShot")]
        public void SetGameShot()
        {
            transform.position = gameShot;
        }

        private void Update()
        {

        }
    }
}
