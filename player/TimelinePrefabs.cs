// The timeline editor prefabs the Resources folder would hold: the clip (toggle, canvas, its body,
// left and right handle drags), the one-minute time scale element with its minute and 10-second
// labels, and the origin and insert marks shown while a clip is moved.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneBuilder;

namespace Player
{
    public static class TimelinePrefabs
    {
        public static void Register()
        {
            GameObject clip = Prefab("TimelineEditor/Clip");
            clip.GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 60f);
            clip.AddComponent<Toggle>();
            clip.AddComponent<Canvas>();
            TimelineClipUI clipUI = clip.AddComponent<TimelineClipUI>();
            // The body drag moves the clip itself; the handles sit on its left and right edges.
            Set(clipUI, "_bodyDrag", Horizontal(clip));
            foreach ((string field, float edge) in new[] { ("_leftHandleDrag", 0f), ("_rightHandleDrag", 1f) })
            {
                GameObject handle = Node(field, clip.transform);
                RectTransform rect = handle.AddComponent<RectTransform>();
                rect.anchorMin = rect.anchorMax = new Vector2(edge, 0.5f);
                rect.sizeDelta = new Vector2(10f, 60f);
                rect.anchoredPosition = Vector2.zero;
                Set(clipUI, field, Horizontal(handle));
            }
            FillWidgets(clipUI);

            GameObject element = Prefab("TimelineEditor/TimeScaleElement");
            element.AddComponent<ClickCountDetector>();
            TimelineScaleElementUI elementUI = element.AddComponent<TimelineScaleElementUI>();
            FillWidgets(elementUI);
            Node<TextMeshProUGUI>("Text", ((Transform)Get(elementUI, "_scaleMinute")));
            for (int i = 0; i < 6; i++)
            {
                Node<TextMeshProUGUI>("Text", Node(i * 10 + "s", (Transform)Get(elementUI, "_scale10Seconds")).transform);
            }

            Prefab("TimelineEditor/OriginMark").GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 60f);
            Prefab("TimelineEditor/InsertMark").GetComponent<RectTransform>().sizeDelta = new Vector2(4f, 60f);
        }

        private static Drag Horizontal(GameObject target)
        {
            Drag drag = target.AddComponent<Drag>();
            Set(drag, "_horizontal", true);
            return drag;
        }
    }
}
