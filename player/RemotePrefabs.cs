// The remote prefabs the Resources folder would hold (the disk recorder's timeline row, the video
// router's routing row) and what the scene sets on the disk recorder panel: its toggle groups, the
// slot toggles' images, the timeline list and the transport polling switched on.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneBuilder;

namespace Player
{
    public static class RemotePrefabs
    {
        public static void Register()
        {
            GameObject item = Prefab("Modules/HyperdeckModuleTimelineItem");
            item.AddComponent<Toggle>();
            HyperdeckRemoteTimelineItemUI itemUI = item.AddComponent<HyperdeckRemoteTimelineItemUI>();
            Set(itemUI, "_playingColor", new Color(0.2f, 0.6f, 0.2f, 1f));
            FillWidgets(itemUI);

            FillWidgets(Prefab("Modules/VideohubModuleRoutingListItem").AddComponent<VideohubModuleRoutingListItemUI>());
        }

        public static void Hyperdeck(HyperdeckRemoteUI remote)
        {
            GameObject formatState = Node("_formatDiskState", remote.transform, false);
            formatState.AddComponent<ImageBlinking>();
            Node<TextMeshProUGUI>("Text", formatState.transform);
            Set(remote, "_formatDiskState", formatState);
            Scrollbar position = Node<Scrollbar>("_scrollbarClipPosition", remote.transform);
            position.gameObject.AddComponent<PointerInterractDetection>();
            Set(remote, "_scrollbarClipPosition", position);
            ToggleGroup timeline = ScrollView<ToggleGroup>("Timeline", remote.transform);
            Set(remote, "_transformTimelineList", timeline.transform);
            Set(remote, "_toggleGroupTimelineList", timeline);
            FillWidgets(remote);
            Group(remote, "Transport", "_togglePlay", "_togglePause", "_toggleRecord", "_toggleStop", "_toggleFastBackward", "_toggleFastForward");
            Group(remote, "PlayMode", "_togglePlayAll", "_togglePlaySingleClip");
            foreach (Toggle slot in Group(remote, "Slots", "_toggleSlot1", "_toggleSlot2"))
            {
                slot.gameObject.AddComponent<Image>();
            }
            ((Toggle)Get(remote, "_toggleTransportPolling")).isOn = true;
        }

        private static Toggle[] Group(HyperdeckRemoteUI remote, string name, params string[] fields)
        {
            ToggleGroup group = Node<ToggleGroup>(name, remote.transform);
            Toggle[] toggles = System.Array.ConvertAll(fields, field => (Toggle)Get(remote, field));
            foreach (Toggle toggle in toggles)
            {
                toggle.group = group;
            }
            return toggles;
        }
    }
}
