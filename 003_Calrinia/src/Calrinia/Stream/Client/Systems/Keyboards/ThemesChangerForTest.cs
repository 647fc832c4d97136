/*
 * Re-initialises the keyboard, then hides the fifth child of each child transform and shows it
 * only under the child at the target index.
 */
using UnityEngine;

namespace Calrinia.Stream.Client.Systems.Keyboards
{
    public class ThemesChangerForTest : MonoBehaviour
    {
        public KeyboardManager keyboardManager;
        public void SelectTheme(int target)
        {
            keyboardManager.InitKeyboard();
            for (var i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).GetChild(4).gameObject.SetActive(false);
            }
            transform.GetChild(target).GetChild(4).gameObject.SetActive(true);
        }
    }
}
