/*
 * A single key of an on-screen keyboard that forwards presses to a KeyboardManager and adjusts its
 * own label and interactivity when the manager switches modes. InitKey must run first, because it
 * stores the manager, subscribes PressButton to the PressableButton click event and sets the
 * label; OnEnable and PressButton rely on that stored manager. SetShiftState only records the flag
 * and switches the font style, while ShowAdditionalValue swaps the label between the primary and
 * alternate values and disables the Shift key during that mode. PressButton sends a typed
 * character or a command name to the manager. CheckContainInvalidChars hides keys that could not
 * be typed into a file name.
 */
using System.IO;
using MixedReality.Toolkit.Input;
using MixedReality.Toolkit.UX;
using TMPro;
using UnityEngine;

namespace Calrinia.Stream.Client.Systems.Keyboards
{
    public enum KeyType
    {
        Character,
        Backspace,
        Enter,
        Space,
        Shift,
        Emoji,
        AdditionalSymbols
    }
    
    public class KeyButtonScript : MonoBehaviour
    {
        [Header("KEY")] 
        public KeyType keyType;
        public Vector2 keySize;
        public string keyValue;

        public string keyAdditionalValue;

        public TextMeshProUGUI targetTextKey;

        private UnityEngine.EventSystems.EventTrigger _trigger;
        
        private PressableButton _button;
        
        private bool _isShifted;
        private bool _isShowAdditionalValue;

        private KeyboardManager _manager;

        /// <summary>
        /// The getter reads only the button component; the setter goes through SetEnable, which
        /// also toggles the collider.
        /// </summary>
        public bool IsEnable { get => InteractableComponent.enabled; set => SetEnable(value); }

        public PressableButton InteractableComponent => GetComponent<PressableButton>();
        public BoxCollider BoxCollider => GetComponent<BoxCollider>();

        private void OnEnable()
        {
            // Until InitKey has stored a manager, enabling leaves the label untouched.
            if (_manager == null)
                return;
            
            targetTextKey.text = keyValue;
        }

        public void InitKey(KeyboardManager manager)
        {
            _manager = manager; 
            _button = GetComponent<PressableButton>();
            // Removing before adding keeps a repeated InitKey from subscribing PressButton twice.
            _button.OnClicked?.RemoveListener(PressButton);
            _button.OnClicked?.AddListener(PressButton);
            targetTextKey.text = keyValue;
        }

        public void SetShiftState(bool isShifted)
        {
            _isShifted = isShifted;
            targetTextKey.fontStyle = isShifted ? FontStyles.UpperCase : FontStyles.LowerCase;
        }

        public void ShowAdditionalValue(bool isShowAdditionalValue)
        {
            _isShowAdditionalValue = isShowAdditionalValue;

            if (keyType == KeyType.Shift)
            {
                // Shift is disabled while alternate values are shown and re-enabled once they are
                // hidden.
                SetEnable(!_isShowAdditionalValue);
            }

            if(keyType == KeyType.Character || keyType == KeyType.AdditionalSymbols)
            {
                // A key with no alternate value always shows its primary value, whatever the mode.
                if (string.IsNullOrEmpty(keyAdditionalValue))
                {
                    targetTextKey.text = keyValue;
                    return;
                }

                targetTextKey.text = _isShowAdditionalValue ? keyAdditionalValue : keyValue;
            }    
        }

        public void CheckContainInvalidChars()
        {
            if (keyType == KeyType.Enter)
                return;
            
            // Splitting on every invalid file-name character and rejoining strips them, so "a/"
            // becomes "a", differs from the original, and the key is hidden; Enter is exempt from
            // this.
            var keyValueWithoutInvalidChars = string.Join("", keyValue.Split(Path.GetInvalidFileNameChars() ));
            gameObject.SetActive(keyValue.Equals(keyValueWithoutInvalidChars));
        }

        #region Key Interact

        
        public void PressButton()
        {
            // The displayed label is sent rather than keyValue, so the alternate symbol is typed
            // in that mode; case is applied here because the shift font style only changes how the
            // label looks.
            var pressedValue = targetTextKey.text;
            switch (keyType)
            {
                case KeyType.Character:
                    _manager.PressKey(_isShifted ? pressedValue.ToUpper() : pressedValue.ToLower());
                    break;
                case KeyType.Backspace:
                    _manager.PressKey("Backspace");
                    break;
                case KeyType.Enter:
                    _manager.PressKey("Enter");
                    break;
                case KeyType.Space:
                    _manager.PressKey("Space");
                    break;
                case KeyType.Shift:
                    _manager.PressShift();
                    break;
                case KeyType.AdditionalSymbols:
                    _manager.ShowAdditionalKeys();
                    break;
                case KeyType.Emoji:
                    break;
                
            }
        }
        
        #endregion

        #region Update

        [ContextMenu("Update Text")]
        void UpdateText()
        {
           targetTextKey.text = keyValue;
        }

        #endregion

        public void SetEnable(bool isEnabled)
        {
            // Returning early skips redundant toggling when the button already has the requested
            // state.
            if (isEnabled == IsEnable)
                return;
            
            if (InteractableComponent != null)
                InteractableComponent.enabled = isEnabled;
            
            if (BoxCollider != null)
                BoxCollider.enabled = isEnabled;

        }
    }
}
