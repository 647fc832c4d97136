/*
 * Shows one history entry's bookmark state and lets the user edit that entry's label and address
 * in place. A data-binding change to the bookmark flag switches the row back to normal mode and
 * swaps the icon and the bookmarked or not-bookmarked text. StartEditMode fills the input fields
 * from a HistoryElement and keeps it in _lastStoredData. StopEditMode must come after it, because
 * it checks the inputs against that stored element and the history data source before returning an
 * edited element. Warning and confirmation dialogs are shown through the shared DialogHandler.
 */
using MixedReality.Toolkit.Data;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MixedReality.Toolkit.UX;
using Calrinia.Stream.Utils;
using System.Net;

public class DataConsumerHistoryBookmarked : DataConsumerCustomBase
{
    /// <summary>
    /// Key path of where to retrieve icon within the data source data set.
    /// </summary>
    [Tooltip("Key path of where to retrieve icon within the data source data set.")]
    [SerializeField] private string _keyPath = "IsBookmarked";

    /// <summary>
    /// Resolved from the first configured data source type when key paths are registered, and used
    /// by StopEditMode to check for duplicate labels.
    /// </summary>
    private DataSourceHistory _historyDataSource;

    [SerializeField] protected Image bookmarkImage;
    [SerializeField] protected GameObject bookmarkedText;
    [SerializeField] protected GameObject nonBookmarkedText;

    [Tooltip("Image to show in history page if element is bookmarked.")]
    [SerializeField] private Sprite _bookmarkedImage;
    [Tooltip("Image to show in history page if element is not bookmarked.")]
    [SerializeField] private Sprite _notBookmarkedImage;
    /// <summary>
    /// The element passed to StartEditMode; StopEditMode compares the edited inputs against it and
    /// returns it unchanged on revert or when a check fails.
    /// </summary>
    [SerializeField] protected HistoryElement _lastStoredData;

    #region EditingModeComponents
    [Space(10), Header("EditingFields")]
    [SerializeField] protected GameObject EditingFields;
    [Space(5)]
    [SerializeField] protected TMP_InputField LabelInputField;
    [SerializeField] protected TMP_InputField AddressInputField;
    [SerializeField] protected PressableButton ConfirmButton;
    [SerializeField] protected PressableButton CancelButton;
    #endregion EditingModeComponents

    #region NormalModeComponents
    [Space(10), Header("NormalFields")]
    [SerializeField] protected GameObject NormalFields;
    #endregion NormalModeComponents

    protected override void AddVariableKeyPathsForComponent(Component component)
    {
        // Registers for changes to the bookmark flag at _keyPath, so ProcessDataChanged receives
        // its value.
        AddKeyPathListener(_keyPath, null);

        try
        {
            // If the source is of another type, the cast leaves _historyDataSource null; a failing
            // lookup is only logged.
            _historyDataSource = GetBestDataSource(DataSourceTypes[0]) as DataSourceHistory;
        }
        catch (Exception e)
        {
            Debug.LogError($"[DataConsumerBookmarkedElement]: {e.Message}");
        }
    }

    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
    {
        if (localKeyPath == _keyPath)
        {
            // The value is unboxed as bool below, and a null would throw there, so a null is
            // logged and ignored instead.
            if (value == null)
            {
                Debug.LogError($"Value should not be null for resolvedKeyPath {resolvedKeyPath}");
                return;
            }

            // Any bookmark change ends a running edit without saving it and shows the normal
            // fields again.
            EditingFields.SetActive(false);
            NormalFields.SetActive(true);
            // Turns off automatic attach and detach on both text consumers, so that only
            // ChangeIconAndText shows or hides them.
            bookmarkedText.GetComponent<DataConsumerCustomText>().AutoAttachAndDetach = false;
            nonBookmarkedText.GetComponent<DataConsumerCustomText>().AutoAttachAndDetach = false;

            ChangeIconAndText((bool)value);
        }
    }

    private void ChangeIconAndText(bool isBookmarked)
    {
        if (isBookmarked)
        {
            bookmarkImage.sprite = _bookmarkedImage;
            bookmarkedText.SetActive(true);
            nonBookmarkedText.SetActive(false);
        }
        else
        {
            bookmarkImage.sprite = _notBookmarkedImage;
            bookmarkedText.SetActive(false);
            nonBookmarkedText.SetActive(true);
        }
    }

    protected override Type[] GetComponentTypes()
    {
        return new Type[] { typeof(Image) };
    }

    public void StartEditMode(HistoryElement originalElement)
    {
        _lastStoredData = originalElement;

        NormalFields.SetActive(false);
        EditingFields.SetActive(true);
        // Prefills "address:port", for example "X:9000" for a stored port of 9000, which
        // ParseAddressAndPort splits again on confirm.
        AddressInputField.text = $"{_lastStoredData.Address}" + $":{_lastStoredData.Port}";
        LabelInputField.text = _lastStoredData.Label ?? "";
    }

    /// <summary>
    /// Leaves edit mode and reports whether the edits should be applied. It returns false, with
    /// editedElement equal to the original, when reverting or when a check fails; each failed check
    /// shows a warning. Otherwise it returns true with a new element. The checks run in this order:
    /// valid address, label not blank, label unique.
    /// </summary>
    public bool StopEditMode(out HistoryElement editedElement, bool revert = false)
    {
        NormalFields.SetActive(true);
        EditingFields.SetActive(false);
        editedElement = _lastStoredData;

        if (revert) return false;

        // ParseAddressAndPort returns false when no port was typed, so the stored port is kept.
        // Malformed input such as "X:abc" yields an empty address and fails the next check.
        var isUsingDefaultPort = !ParseAddressAndPort(AddressInputField.text, out var addressWithPort);

        if (string.IsNullOrEmpty(addressWithPort.Item1) || !ConnectionManager.TryValidatingIPAddress(addressWithPort.Item1, out var _))
        {
            ShowWarningDialog("Invalid IP Adress", "You have entered an invalid IP Address. Please enter a valid adress !");
            return false;
        }

        if (string.IsNullOrWhiteSpace(LabelInputField.text))
        {
            ShowWarningDialog("Invalid Label", "You have entered an invalid label for the bookmark. Please enter a valid label !");
            return false;
        }

        // A label that already exists in the data source is rejected only if it differs from this
        // element's own label, so keeping the current label passes.
        if (_historyDataSource.DoesLabelAlreadyExist(LabelInputField.text, out var _) && _lastStoredData.Label != LabelInputField.text)
        {
            ShowWarningDialog("Duplicate Label", "You have entered an already existing label for the bookmark. Please enter a different label !");
            return false;
        }

        var isIpDifferent = addressWithPort.Item1 != _lastStoredData.Address;
        var isPortDifferent = addressWithPort.Item2 != _lastStoredData.Port;


        // Take a stored element at X:9000. Typing "Y" builds a new element at Y:9000 with the new
        // label; typing "X" only copies the stored element and sets the new label.
        if (isUsingDefaultPort)
        {
            if (isIpDifferent)
            {
                editedElement = new HistoryElement(addressWithPort.Item1, _lastStoredData.Port, 0, 0, LabelInputField.text);
            }
            else
            {
                editedElement = new HistoryElement(_lastStoredData);
                editedElement.Label = LabelInputField.text;
            }
        }
        else
        {
            // With X:9000 stored, typing "X:9001" changes the endpoint, so a new element is built
            // and marked as not bookmarked; typing "X:9000" copies the stored element with the new
            // label.
            if (isIpDifferent || isPortDifferent)
            {
                editedElement = new HistoryElement(addressWithPort.Item1, addressWithPort.Item2, 0, 0, LabelInputField.text);
                editedElement.IsBookmarked = false;
            }
            else
            {
                editedElement = new HistoryElement(_lastStoredData);
                editedElement.Label = LabelInputField.text;
            }
        }

        return true;
    }

    /// <summary>
    /// Shows a dialog with a single OK button, which only logs the button type.
    /// </summary>
    public void ShowWarningDialog(string header, string message)
    {
        DialogHandler.Instance.Get()
                              .SetHeader(header)
                              .SetBody(message)
                              .SetNeutral("OK", args =>
                              {
                                  Debug.Log("Dialog confirmed with " + args.ButtonType.ToString());
                              })
                              .Show();
    }

    /// <summary>
    /// Only the icon and text change here: Revert shows the bookmarked state again, and Confirm
    /// shows the not-bookmarked state.
    /// </summary>
    public void ShowConfirmationDialog(string header, string message)
    {
        DialogHandler.Instance.Get()
                              .SetHeader(header)
                              .SetBody(message)
                              .SetNegative("Revert", args => 
                              {
                                  ChangeIconAndText(true);
                              })
                              .SetPositive("Confirm", (args) =>
                              {
                                  ChangeIconAndText(false);
                              })
                              .Show();
    }

    /// <summary>
    /// Splits the text on ':' and returns true only when a port was given and parses as uint. With
    /// no colon, the text is kept as the address with port 0 if IPAddress.TryParse accepts it;
    /// otherwise the result is ("", 0). A non-numeric port also gives ("", 0).
    /// </summary>
    private bool ParseAddressAndPort(string text, out Tuple<string, uint> addressWithPort)
    {
        var split = text.Split(':');
        if (split.Length == 1)
        {
            if (!IPAddress.TryParse(split[0], out _))
            {
                addressWithPort = new Tuple<string, uint>(string.Empty, 0);
                return false;
            }

            addressWithPort = new Tuple<string, uint>(split[0], 0);
            return false;
        }

        if (!uint.TryParse(split[1], out var port))
        {
            addressWithPort = new Tuple<string, uint>(string.Empty, 0);
            return false;
        }

        addressWithPort = new Tuple<string, uint>(split[0], port);
        return true;
    }
}
