/*
 * Holds one input action for a legend row and tints the row's name text, binding text and optional
 * icon to show whether that control is currently usable.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class BindingVisualController : MonoBehaviour
{
    [SerializeField]
    private InputAction _visualizedAction;
    [SerializeField]
    private ColorBlock _visualizationColors;

    public TMP_Text ActionNameText;
    public TMP_Text BindingText;
    public Image ActionIcon;

    internal void UpdateAction(InputAction inputAction)
    {
        _visualizedAction = inputAction;
    }

    internal void SetControlsActive(bool active)
    {
        // Active rows take the color block's normal color and inactive rows its disabled color;
        // the two texts must be assigned, while the icon may be left empty.
        Color statusColor = active ? _visualizationColors.normalColor : _visualizationColors.disabledColor;
        ActionNameText.color = statusColor;
        BindingText.color = statusColor;
        if (ActionIcon != null)
        {
            ActionIcon.color = statusColor;
        }
    }
}
