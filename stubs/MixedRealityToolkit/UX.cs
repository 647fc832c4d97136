// Stands in for the toolkit's UX controls (MixedReality.Toolkit.UX): pressable button, toggle collection,
// slider, dialogs and their pool, and the canvas proxy interactor.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit;

namespace MixedReality.Toolkit.UX
{
    public enum ToggleType
    {
        Button,
        Toggle,
        OneWayToggle
    }

    /// <summary>A button the host presses with <see cref="Click"/>.</summary>
    public class PressableButton : MonoBehaviour
    {
        public ToggleType ToggleMode = ToggleType.Button;

        public UnityEvent OnClicked = new UnityEvent();

        /// <summary>Raised with the new state when the toggled state changes.</summary>
        public UnityEvent<bool> OnToggled = new UnityEvent<bool>();

        [SerializeField]
        private bool isToggled;

        /// <summary>
        /// A plain bool in this stub; in MRTK3 IsToggled is a TimedFlag, and its entered and exited
        /// events do the work that OnToggled does here.
        /// </summary>
        public bool IsToggled => isToggled;

        public void ForceSetToggled(bool toggled, bool fireEvents = true)
        {
            if (isToggled == toggled)
            {
                return;
            }
            isToggled = toggled;
            if (fireEvents)
            {
                OnToggled.Invoke(toggled);
            }
        }

        /// <summary>
        /// In MRTK3 a button is clicked through XR interaction; in this stub the host calls Click,
        /// which does nothing while the button is inactive or disabled.
        /// </summary>
        public void Click()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            if (ToggleMode == ToggleType.Toggle)
            {
                ForceSetToggled(!isToggled);
            }
            else if (ToggleMode == ToggleType.OneWayToggle)
            {
                ForceSetToggled(true);
            }
            OnClicked.Invoke();
        }
    }

    /// <summary>Buttons of which one is toggled.</summary>
    public class ToggleCollection : MonoBehaviour
    {
        [SerializeField]
        private List<PressableButton> toggles = new List<PressableButton>();

        public UnityEvent<int> OnToggleSelected = new UnityEvent<int>();

        public List<PressableButton> Toggles { get => toggles; }
        public int CurrentIndex { get; private set; } = -1;

        protected virtual void Awake()
        {
            for (int i = 0; i < toggles.Count; i++)
            {
                int index = i;
                toggles[i]?.OnClicked.AddListener(() => SetSelection(index));
            }
        }

        /// <summary>Toggles the button at the index on and the others off.</summary>
        public void SetSelection(int index, bool force = false)
        {
            if (index < 0 || index >= toggles.Count)
            {
                return;
            }
            bool changed = index != CurrentIndex;
            CurrentIndex = index;
            for (int i = 0; i < toggles.Count; i++)
            {
                toggles[i]?.ForceSetToggled(i == index);
            }
            if (changed)
            {
                OnToggleSelected.Invoke(index);
            }
        }
    }

    public class SliderEventData
    {
        /// <summary>
        /// This stub carries only the new value, while MRTK3's slider event data also holds the old
        /// one.
        /// </summary>
        public SliderEventData(float newValue)
        {
            NewValue = newValue;
        }

        public float NewValue { get; }
    }

    public class Slider : MonoBehaviour
    {
        [SerializeField]
        private float value;

        public UnityEvent<SliderEventData> OnValueUpdated = new UnityEvent<SliderEventData>();

        /// <summary>Raises <see cref="OnValueUpdated"/> when it changes.</summary>
        public float Value
        {
            get => value;
            set
            {
                if (this.value == value)
                {
                    return;
                }
                this.value = value;
                OnValueUpdated.Invoke(new SliderEventData(value));
            }
        }
    }

    public enum DialogButtonType
    {
        Positive,
        Negative,
        Neutral
    }

    public class DialogButtonEventArgs
    {
        public DialogButtonType ButtonType { get; set; }
    }

    public class DialogDismissedEventArgs { }

    public interface IDialog
    {
        Action<DialogDismissedEventArgs> OnDismissed { get; set; }
        IDialog SetHeader(string header);
        IDialog SetBody(string body);
        IDialog SetPositive(string label, Action<DialogButtonEventArgs> action = null);
        IDialog SetNegative(string label, Action<DialogButtonEventArgs> action = null);
        IDialog SetNeutral(string label, Action<DialogButtonEventArgs> action = null);
        IDialog Show();
        void Dismiss();
    }

    /// <summary>A dialog that <see cref="Show"/> prints; the host presses a button by its label with <see cref="Press"/>.</summary>
    public class Dialog : IDialog
    {
        private readonly List<(DialogButtonType type, string label, Action<DialogButtonEventArgs> action)> _buttons = new List<(DialogButtonType, string, Action<DialogButtonEventArgs>)>();

        public Action<DialogDismissedEventArgs> OnDismissed { get; set; }
        public string Header { get; private set; } = "";
        public string Body { get; private set; } = "";
        public IEnumerable<string> ButtonLabels => _buttons.Select(b => b.label);
        public bool IsDismissed { get; private set; }

        public IDialog SetHeader(string header)
        {
            Header = header ?? "";
            return this;
        }

        public IDialog SetBody(string body)
        {
            Body = body ?? "";
            return this;
        }

        public IDialog SetPositive(string label, Action<DialogButtonEventArgs> action = null) => SetButton(DialogButtonType.Positive, label, action);
        public IDialog SetNegative(string label, Action<DialogButtonEventArgs> action = null) => SetButton(DialogButtonType.Negative, label, action);
        public IDialog SetNeutral(string label, Action<DialogButtonEventArgs> action = null) => SetButton(DialogButtonType.Neutral, label, action);

        /// <summary>
        /// This stub only records the dialog as open and writes it to the log, whereas MRTK3's
        /// dialog is an object shown in the scene.
        /// </summary>
        public IDialog Show()
        {
            if (!IsDismissed)
            {
                DialogPool.OpenDialog = this;
                Debug.Log(ToString());
            }
            return this;
        }

        /// <summary>Runs the action of the button with that label and dismisses the dialog; false when there is none.</summary>
        public bool Press(string label)
        {
            var button = _buttons.FirstOrDefault(b => string.Equals(b.label, label, StringComparison.OrdinalIgnoreCase));
            if (IsDismissed || button.label == null)
            {
                return false;
            }
            button.action?.Invoke(new DialogButtonEventArgs { ButtonType = button.type });
            Dismiss();
            return true;
        }

        public override string ToString()
        {
            return $"[Dialog] {Header}\n{Body}\n{string.Join(" ", _buttons.Select(b => $"[{b.label}]"))}";
        }

        private IDialog SetButton(DialogButtonType type, string label, Action<DialogButtonEventArgs> action)
        {
            _buttons.RemoveAll(b => b.type == type);
            if (!string.IsNullOrEmpty(label))
            {
                _buttons.Add((type, label, action));
            }
            return this;
        }

        public void Dismiss()
        {
            if (IsDismissed)
            {
                return;
            }
            IsDismissed = true;
            if (DialogPool.OpenDialog == this)
            {
                DialogPool.OpenDialog = null;
            }
            OnDismissed?.Invoke(new DialogDismissedEventArgs());
        }
    }

    /// <summary>Hands out dialogs; <see cref="OpenDialog"/> is the one shown last and not yet dismissed.</summary>
    public class DialogPool : MonoBehaviour
    {
        public enum Policy
        {
            DismissExisting
        }

        [NonSerialized]
        private Dialog _current;

        public static Dialog OpenDialog { get; internal set; }

        public IDialog Get(Policy policy = Policy.DismissExisting)
        {
            if (policy == Policy.DismissExisting)
            {
                _current?.Dismiss();
            }
            return _current = new Dialog();
        }

        private void OnDestroy()
        {
            if (OpenDialog == _current)
            {
                OpenDialog = null;
            }
        }
    }

    public class CanvasProxyInteractor : XRBaseInteractor
    {
    }
}
