using UnityEngine;

namespace Host
{
    public static partial class Scene
    {
        private static GameObject HistoryPage(DataSourceHistory history, DataControllerHistory controller)
        {
            return Prefab("History");
        }

        private static GameObject BookmarksPage(DataSourceHistory history, DataControllerHistory controller)
        {
            return Prefab("Bookmarks");
        }

        private static GameObject SettingsPage(DataSourceSettings settings, DataControllerSettings controller, PanelViewModeManager viewMode)
        {
            return Prefab("Settings");
        }
    }
}
