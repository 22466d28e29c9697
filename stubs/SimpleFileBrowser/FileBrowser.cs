// Stand-in for SimpleFileBrowser, written for this project: the in-app load dialog. The
// coroutine asks the engine's dialog (console "pick"/"cancel" or a queued answer) and leaves the
// answer in Success and Result.
using System.Collections;
using UnityEngine;

namespace SimpleFileBrowser
{
    public static class FileBrowser
    {
        public static bool Success { get; private set; }

        public static string Result { get; private set; }

        public static IEnumerator WaitForLoadDialog(bool folderMode, string initialPath, string title, string loadButtonText)
        {
            Success = false;
            Result = null;
            string[] paths = Engine.Dialog(title);
            if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
            {
                Success = true;
                Result = paths[0];
            }
            yield break;
        }
    }
}
