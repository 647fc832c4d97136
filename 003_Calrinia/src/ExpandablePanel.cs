/*
 * Switches between an expanded and a minimized GameObject so that one of them is active, and can
 * swap a button's sprite to match. Start applies the initial state and Toggled flips it, both
 * through Minimize and Expand, which also record the state in IsExpanded.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpandablePanel : MonoBehaviour
{
    /// <summary>
    /// When true, ButtonIcon's sprite changes on every state change, so ButtonIcon must then be
    /// assigned.
    /// </summary>
    public bool IsToggle;
    public Image ButtonIcon;
    [Header("Expanded")]
    [SerializeField]
    private GameObject _expandedPanel;
    [SerializeField]
    private Sprite _minimizeIcon;
    [Header("Minimized")]
    [SerializeField]
    private GameObject _minimizedPanel;
    [SerializeField]
    private Sprite _expandIcon;
    /// <summary>
    /// Read only in Start, so changing it afterwards does nothing.
    /// </summary>
    public bool StartMinimized = true;
    private bool _isExpanded;
    public bool IsExpanded
    {
        get => _isExpanded;
        private set => _isExpanded = value;
    }

    void Start()
    {
        if (StartMinimized)
        {
            Minimize();
        }
        else
        {
            Expand();
        }
    }

    public void Toggled()
    {

        // _isExpanded stays false until Start runs, so a Toggled call before Start expands the
        // panel.
        if (_isExpanded)
        {
            Minimize();
        }
        else
        {
            Expand();
        }

    }

    public void Minimize()
    {
        _expandedPanel.SetActive(false);
        _minimizedPanel.SetActive(true);
        if (IsToggle)
        {
            ButtonIcon.sprite = _expandIcon;
        }
        IsExpanded = false;
    }

    public void Expand()
    {
        _expandedPanel.SetActive(true);
        _minimizedPanel.SetActive(false);
        if (IsToggle)
        {
            ButtonIcon.sprite = _minimizeIcon;
        }
        IsExpanded = true;
    }
}
