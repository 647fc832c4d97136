using Calrinia.Stream.Client.Systems.Keyboards;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace Calrinia.Stream.Client.GlobalGUI.VirtualKeyboard
{
    /// <summary>
    /// Helper class for the KeyboardManager class retained manager from KeyboardManager
    /// This class in use to host the current and related keyboardManager
    /// This class can be in instantiated in case of multiple keyboard are required
    /// </summary>
    public class StreamVirtualKeyboard : MonoBehaviour
    {
        /// <summary>
        /// Each Awake overwrites this, so with several keyboards it points at the one that woke
        /// last.
        /// </summary>
        public static StreamVirtualKeyboard Instance;

        public KeyboardManager KeyboardManager;
        public KeyboardManager CurrentKeyboardManager;

        [SerializeField]
        private float _offset = default;
        /// <summary>
        /// The offset of the keyboard on the vertical axis
        /// </summary>
        [SerializeField]
        private float _offsetYaxis = default;

        /// <summary>
        /// The transform the keyboard is placed at; if unset, the keyboard is placed in front of the camera
        /// </summary>
        [SerializeField]
        private Transform _spawningTransform = default;

        /// <summary>
        /// Fails when CurrentKeyboardManager is unset, so assign it before calling UpdatePosition.
        /// </summary>
        public Transform CurrentKeyboardTransform => CurrentKeyboardManager.gameObject.transform;


        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Update the position of the virtual keyboard
        /// </summary>
        public void UpdatePosition()
        {
            // Camera.main must exist; it is looked up again on every call.
            var cameraTransform = Camera.main.gameObject.transform;
            Vector3 cameraRot = cameraTransform.eulerAngles;
            // Keep only yaw so the keyboard stays upright when the head tilts, e.g. camera (30,
            // 90, 10) becomes (0, 90, 0).
            cameraRot = new Vector3(0f, cameraRot.y, 0f);
            if (_spawningTransform == null)
            {
                // Forward includes pitch, so looking down also lowers the keyboard; e.g. an
                // _offset of 0.5 puts it 0.5 units along the view direction.
                Vector3 keyboardPos = cameraTransform.transform.forward * _offset + cameraTransform.transform.position;
                // Then lower it by _offsetYaxis along world Y, whatever the head orientation.
                keyboardPos = new Vector3(keyboardPos.x, keyboardPos.y - _offsetYaxis, keyboardPos.z);
                CurrentKeyboardTransform.position = keyboardPos;
                CurrentKeyboardTransform.eulerAngles = cameraRot;
                return;
            }

            CurrentKeyboardTransform.position = _spawningTransform.position;
            CurrentKeyboardTransform.rotation = _spawningTransform.rotation;
        }
    }
}
