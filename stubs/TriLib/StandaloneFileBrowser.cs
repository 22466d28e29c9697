// Stand-in for TriLib's StandaloneFileBrowser, written for this project: the native file and
// folder dialogs. Each one asks the engine's dialog (console "pick"/"cancel" or a queued answer)
// and hands the picked paths back as items, or null when cancelled.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TriLibCore.SFB
{
    public static class StandaloneFileBrowser
    {
        public static IList<ItemWithStream> OpenFolderPanel(string title, string directory, bool multiselect)
        {
            return Ask(title, multiselect);
        }

        public static void OpenFolderPanelAsync(string title, string directory, bool multiselect, Action<IList<ItemWithStream>> cb)
        {
            IList<ItemWithStream> items = Ask(title, multiselect);
            cb?.Invoke(items);
        }

        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<IList<ItemWithStream>> cb)
        {
            IList<ItemWithStream> items = Ask(title, multiselect);
            cb?.Invoke(items);
        }

        private static IList<ItemWithStream> Ask(string title, bool multiselect)
        {
            string[] paths = Engine.Dialog(title);
            if (paths == null)
            {
                return null;
            }
            List<ItemWithStream> items = new List<ItemWithStream>();
            foreach (string path in paths)
            {
                if (string.IsNullOrEmpty(path))
                {
                    continue;
                }
                items.Add(new ItemWithStream { Name = path });
                if (!multiselect)
                {
                    break;
                }
            }
            return items;
        }
    }
}
