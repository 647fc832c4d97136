/*
 * Drives a single bookmark entry in a list. When its ID key path changes it loads the entry's
 * HistoryElement from the data source and shows either read-only fields with connect, edit and
 * delete buttons or the editing fields; entries missing an address or label open in edit mode.
 * StartEditMode fills the inputs from the stored element, and StopEditMode validates the address,
 * the label and label uniqueness. StopEditMode returns either the stored element or a new one; the
 * shown code does not write the result back to the data source.
 */
using MixedReality.Toolkit.Data;
using System;
using System.Net;
using TMPro;
using UnityEngine;
using MixedReality.Toolkit.UX;
using Calrinia.Stream.Utils;

public class DataConsumerBookmarkedElement : DataConsumerCustomBase
{
    [SerializeField]
    private string _keyPathForUniqueID = "ID";

    [SerializeField]
    private DialogPool _errorDialogPool;

    [SerializeField]
    protected HistoryElement _lastStoredData;

    /// <summary>
    /// Set in AddVariableKeyPathsForComponent; stays null if the lookup throws or returns another
    /// source type.
    /// </summary>
    DataSourceHistory _historyDataSource;

    #region UI Components 
    /// <summary>
    /// EditingFields 
    /// </summary>
    [Space(5)]
    [SerializeField]
    protected string _keyPathForCurrentElement;
    [Header("EditingFields"),Space(10)]
    [SerializeField]
    protected GameObject EditingFields;
    [Space(5)]
    [SerializeField]
    protected TMP_InputField LabelInputField;
    [SerializeField]
    protected TMP_InputField AddressInputField;
    [SerializeField]
    protected PressableButton ConfirmButton;
    [SerializeField]
    protected PressableButton CancelButton;

    /// <summary>
    /// NormalFields
    /// </summary>
    [Header("Fields"),Space(10)]
    [SerializeField]
    protected GameObject NormalFields;
    [Space(5)]
    [SerializeField]
    protected PressableButton ConnectButton;
    [SerializeField]
    protected PressableButton EditButton;
    [SerializeField]
    protected PressableButton DeleteButton;

    #endregion

    protected override void AddVariableKeyPathsForComponent(Component component)
    {
        AddKeyPathListener(_keyPathForUniqueID, null);

        try
        {
            // A failed lookup is only logged, so setup continues without the history source.
            _historyDataSource = GetBestDataSource(DataSourceTypes[0]) as DataSourceHistory;
        }
        catch(Exception ex)
        {
            Debug.LogError($"[DataConsumerBookmarkedElement]: {ex.Message}");
        }
    }
    public ulong GetID()
    {
        return _lastStoredData.ID;
    }
    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
    {
        // Strips the local key and its separator to get the element's own path: for "items[3].ID"
        // with local key "ID", IndexOf gives 9, minus 1 is 8, and [0..8] is "items[3]".
        int charPosition = resolvedKeyPath.IndexOf(localKeyPath) - 1;
        
        // Holds the full path, local key included.
        _keyPathForCurrentElement = resolvedKeyPath;

        // Skipped when the local key is not found (IndexOf -1 gives -2) or sits at the very start.
        if (charPosition > 0)
        {
            try
            {
                _lastStoredData = (HistoryElement)dataSource.GetValue(resolvedKeyPath[0..charPosition]);

                // An incomplete entry, such as a freshly added empty bookmark, opens straight into
                // the editor.
                if (string.IsNullOrEmpty(_lastStoredData.Address) || string.IsNullOrEmpty(_lastStoredData.Label))
                {
                    EditingFields.SetActive(true);
                    NormalFields.SetActive(false);
                }
                else
                {
                    EditingFields.SetActive(false);
                    NormalFields.SetActive(true);
                }
            }
            catch(Exception ex)
            {
                Debug.LogError($"[DataConsumerBookmarkedElement]: {ex.Message}");
            }
        }
    }

    protected override Type[] GetComponentTypes()
    {
        return new Type[1] { typeof(DataConsumerBookmarkedElement) };
    }
    public void StartEditMode()
    {
        NormalFields.SetActive(false);
        
        EditingFields.SetActive(true);
        // Shown as address, colon, port; an entry without an address still shows the colon and its
        // port.
        AddressInputField.text = $"{_lastStoredData.Address}:{_lastStoredData.Port}";
        LabelInputField.text = _lastStoredData.Label ?? "";
    }

    public HistoryElement StopEditMode(bool revert = false)
    {
        // The view switches back before validation, so an invalid entry also closes the editor and
        // leaves the stored element unchanged.
        NormalFields.SetActive(true);
        EditingFields.SetActive(false);

        if (revert)
        {
            // Revert returns the stored element but leaves the typed text in the inputs.
            return _lastStoredData;
        }

        bool hasPort;
        Tuple<string, uint> parsedIpWithPort;
        // hasPort is true only for "host:port" text whose second part parses as an unsigned
        // number.
        hasPort = ParseAddressAndPort(AddressInputField.text, out parsedIpWithPort);

        // When the parser gives no address, the raw text is validated instead; for "myhost",
        // IPAddress.TryParse fails, so "myhost" itself goes to the validator.
        string ipAddress = !string.IsNullOrEmpty(parsedIpWithPort.Item1) ? parsedIpWithPort.Item1 : AddressInputField.text;
        string ipFromDNS;

        if (!ConnectionManager.TryValidatingIPAddress(ipAddress,out ipFromDNS))
        {
            ShowWarningDialog("Invalid IP Address", "You have entered an invalid IP Address. Please enter a valid address !");
            return _lastStoredData;
        }

        if(string.IsNullOrWhiteSpace(LabelInputField.text))
        {
            ShowWarningDialog("Invalid Label", "You have entered an invalid label for the bookmark. Please enter a valid label !");
            return _lastStoredData;
        }

        // A label that already exists is rejected only if it differs from this entry's own label,
        // so saving with an unchanged label passes.
        if (_historyDataSource.DoesLabelAlreadyExist(LabelInputField.text, out _)  && _lastStoredData.Label!=LabelInputField.text)
        {
            ShowWarningDialog("Duplicate Label", "You have entered an already existing label for the bookmark. Please enter a different label !");
            return _lastStoredData;
        }

        bool addressChanged = ipAddress != _lastStoredData.Address;
        // With no port typed, Item2 is 0 here, so this comparison only matters in the hasPort
        // branch.
        bool portChanged = parsedIpWithPort.Item2 != _lastStoredData.Port;

        if (!hasPort)
        {
            // The default port is read from the settings object in the "settings" data source.
            SettingsHolder settings = (SettingsHolder)DataSourceProviderSingleton.Instance.GetDataSource("settings").GetValue("settings");
            parsedIpWithPort = new Tuple<string, uint>(ipAddress, settings.DefaultPort);
            if (addressChanged)
            {
                // An entry that had no address is copied with its other data kept; otherwise a new
                // element is built from the address, the old port and the label, with both middle
                // arguments 0.
                if (string.IsNullOrEmpty(_lastStoredData.Address))
                {
                    return new HistoryElement(_lastStoredData)
                    {
                        Label = LabelInputField.text,
                        Address = parsedIpWithPort.Item1,
                        Port = parsedIpWithPort.Item2
                    };
                }
                else
                {
                    return new HistoryElement(parsedIpWithPort.Item1, _lastStoredData.Port, 0, 0, LabelInputField.text);
                }
            }
            else
            {
                // The address is unchanged, so only the label is replaced on a copy.
                return new HistoryElement(_lastStoredData)
                {
                    Label = LabelInputField.text
                };
            }
            
        }
        else if (addressChanged || portChanged)
        {
            // Same split as above, but using the typed port.
            if (string.IsNullOrEmpty(_lastStoredData.Address))
            {
                return new HistoryElement(_lastStoredData)
                {
                    Label = LabelInputField.text,
                    Address = parsedIpWithPort.Item1,
                    Port = parsedIpWithPort.Item2
                };
            }
            return new HistoryElement(parsedIpWithPort.Item1, parsedIpWithPort.Item2, 0, 0, LabelInputField.text);
        }
        else
        {
            return new HistoryElement(_lastStoredData)
            {
                Label = LabelInputField.text
            };
        }
    }

    public void ShowWarningDialog(string header, string message)
    {
        // The dialog comes from the shared DialogHandler; its OK button only logs the outcome.
        DialogHandler.Instance.Get()
                                        .SetHeader(header)
                                        .SetBody(message)
                                        .SetNeutral("OK", (args) =>
                                        {
                                            Debug.Log($"Warning Dialog outcome is:{args.ButtonType}");
                                        })
                                        .Show();
    }

    private bool ParseAddressAndPort(string text,out Tuple<string,uint> addressWithPort)
    {

        var fields = text.Split(':');

        if (fields.Length == 1)
        {
            if (!IPAddress.TryParse(fields[0], out var address))
            {
                addressWithPort = new Tuple<string, uint>(string.Empty, 0);
                return false;
            }
            addressWithPort = new Tuple<string, uint>(fields[0], 0);
            return false;
        }

        if (!uint.TryParse(fields[1], out var port))
        {
            addressWithPort = new Tuple<string, uint>(string.Empty, 0);
            return false;
        }
        addressWithPort = new Tuple<string, uint>(fields[0], port);

        return true;
    }
}
