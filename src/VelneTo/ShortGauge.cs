using UnityEngine;
using UnityEngine.UI;

namespace VelneTo
{
    public class ShortGauge : MonoBehaviour
    {
        public Text number; //입맛에 따라 text를 TextMesh Pro로 수정이 가능합니다. 이때 public으로 상속 받은 $using TMPro; 를 추가하고 Text를 TMP_Text로 수정해야 스크립트 오류가 뜨지 않습니다.
        public int value; //수치를 담는 곳

        public RectTransform rectTransform; //RectTransform 이외의 건 지원하지 않습니다.
        public CanvasGroup canvasGroup;

        public string statName;
        void Start()
        {
            // Replaces any RectTransform assigned in the Inspector with this object's own.
            rectTransform = GetComponent<RectTransform>();
        }

        public void SetValue(int _value)
        {
            value = _value;
            // The value is stored even with no Text assigned; only the display update is skipped.
            if(number)
            {
                number.text = value.ToString();
            }
        }
        public void Activate(bool active)
        {
            float alpha;
            if (active == true) alpha = 1.0f;
            else alpha = 0.0f;
            // Alpha is written only when it changes, so repeated calls with the same state leave
            // the group untouched.
            if (canvasGroup.alpha != alpha) canvasGroup.alpha = alpha;
        }
    }
}
