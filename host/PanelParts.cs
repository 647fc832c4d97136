using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scene
    {
        private static void Keyboard(GameObject panel)
        {
        }

        /// <summary>
        /// The slider that scrolls a long list of a page.
        /// </summary>
        private static void ScrollSlider(GameObject page, RectTransform collectionParent, ScrollRect scrollView)
        {
        }
    }
}
