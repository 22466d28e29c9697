// The media player prefabs and assets the Resources folder would hold: the playlist row and the
// totals row, the media library row, and the materials the players blit with (blank placeholders).
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneBuilder;

namespace Player
{
    public static class PlayerPrefabs
    {
        public static void Register()
        {
            GameObject item = Prefab("Modules/MediaPlayerModulePlaylistItem");
            item.AddComponent<Toggle>();
            MediaPlayerPlayListItemUI itemUI = item.AddComponent<MediaPlayerPlayListItemUI>();
            Set(itemUI, "_colorItemPlaying", new Color(0.2f, 0.6f, 0.2f, 1f));
            Set(itemUI, "_colorItemError", new Color(0.8f, 0.1f, 0.1f, 1f));
            FillWidgets(itemUI);

            FillWidgets(Prefab("Modules/MediaPlayerModulePlaylistTotal").AddComponent<MediaPlayerPlaylistTotalUI>());

            GameObject media = Prefab("MediaLibrary/MediaLibraryListItem");
            media.AddComponent<Toggle>();
            FillWidgets(media.AddComponent<MediaLibraryListItemUI>());

            foreach (string material in new[] { "Materials/FlipVertical", "Materials/FlipVerticalAndConvertToGamma" })
            {
                Resources.Register(material, new Material { name = material.Substring(material.IndexOf('/') + 1) });
            }
        }
    }
}
