using UnityEngine;

namespace VelneTo
{
    //File name is for JSON editing
    //-> BackgroundViewId concept has been removed / hidden
    [System.Serializable]
    public class BackgroundView
    {
        //Name of the displayed view
        public string name;

        [SerializeField]
        Transform viewTransform;

        [Header("Override Transition")]
        public bool overrideTransition;
        public float transitionDuration;
        public float transitionCurve;

        /// <summary>
        /// Instances created without data are named "defaultView".
        /// </summary>
        public BackgroundView()
        {
            name = "defaultView";
        }

        /// <summary>
        /// A view without a transform reads as the local origin.
        /// </summary>
        public Vector3 viewPos { get {
                if (viewTransform == null)
                    return Vector3.zero;
                else return viewTransform.transform.localPosition;
            } 
        }
    }
}
