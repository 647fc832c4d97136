using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Calrinia.Stream.Client.Systems.Keyboards
{
    /// <summary>
    /// Virtual keyboard that types into a target input field; its keys are the KeyButtonScripts
    /// below it.
    /// </summary>
    public class KeyboardManager : MonoBehaviour
    {
        [Header("TARGET")]
        public TMP_InputField targetInputField;

        private readonly List<KeyButtonScript> _keys = new List<KeyButtonScript>();
        private bool _isShifted;
        private bool _isShowingAdditionalKeys;

        // In Awake, so the keys work as soon as a field shows the keyboard.
        private void Awake()
        {
            InitKeyboard();
        }

        public void InitKeyboard()
        {
            _keys.Clear();
            // Inactive keys are included, so a key hidden before can be checked again.
            _keys.AddRange(GetComponentsInChildren<KeyButtonScript>(true));
            foreach (var key in _keys)
            {
                key.InitKey(this);
                if (key.keyValue != null)
                    key.CheckContainInvalidChars();
            }
        }

        public void PressKey(string key)
        {
            var text = targetInputField.text ?? string.Empty;
            switch (key)
            {
                case "Backspace":
                    if (text.Length > 0)
                        targetInputField.text = text.Substring(0, text.Length - 1);
                    break;
                case "Enter":
                    targetInputField.onEndEdit.Invoke(text);
                    break;
                case "Space":
                    targetInputField.text = text + " ";
                    break;
                default:
                    targetInputField.text = text + key;
                    break;
            }
        }

        public void PressShift()
        {
            _isShifted = !_isShifted;
            foreach (var key in _keys)
            {
                key.SetShiftState(_isShifted);
            }
        }

        public void ShowAdditionalKeys()
        {
            _isShowingAdditionalKeys = !_isShowingAdditionalKeys;
            foreach (var key in _keys)
            {
                key.ShowAdditionalValue(_isShowingAdditionalKeys);
            }
        }
    }
}
