/*
 * Sends settings edits from the UI to the settings data controller as named commands. Each setter
 * stores its new value in _dataObject just before calling SendCommand with the setting's name. The
 * port and timeout fields report when editing ends and are parsed first. The latest SettingsHolder
 * received at the bound key path is kept in _latestSettings.
 */
using MixedReality.Toolkit.Data;
using MixedReality.Toolkit.UX;
using System;
using System.Linq;
using TMPro;
using UnityEngine;

public class DataConsumerSettingsCommandDispatcher : DataConsumerCommandDispatcher
{
    [SerializeField] protected TMP_InputField _defaultPortInputField;
    [SerializeField] protected TMP_InputField _timeoutInputField;
    [SerializeField] protected ToggleCollection _bandwidthSettings;
    [SerializeField] protected ToggleCollection _codecSettings;
    [SerializeField] protected TMP_Text _bandwidthSettingText;
    [SerializeField] protected PressableButton _advancedSettingsToggle;

    [SerializeField] protected SettingsHolder _latestSettings;

    protected override void AttachDataConsumer()
    {
        if (!string.IsNullOrWhiteSpace(dataReferenceKeyPath))
        {
            AddKeyPathListener(dataReferenceKeyPath);
            // Commands go to the controller of the first data source.
            DataController = DataSources.First().Value.DataController;

            // Input listeners are added only when a key path is set.
            _defaultPortInputField.onEndEdit.AddListener(DefaultPortEndEditListener);
            _timeoutInputField.onEndEdit.AddListener(TimeoutEndEditListener);
            // The advanced settings toggle starts off each time the consumer attaches.
            _advancedSettingsToggle.ForceSetToggled(false);

        }
    }

    private void DefaultPortEndEditListener(string port)
    {
        // Non-numeric or negative text is ignored, and nothing is sent.
        if (uint.TryParse(port, out uint defaultPort))
        {
            _dataObject = defaultPort;
            // nameof yields "DefaultPort", so the command name follows the SettingsHolder member.
            SendCommand(nameof(_latestSettings.DefaultPort));
        }
    }

    private void TimeoutEndEditListener(string timeout)
    {
        if (uint.TryParse(timeout, out uint timeOutParsed))
        {
            _dataObject = timeOutParsed;
            SendCommand(nameof(_latestSettings.ConnectionTimeout));
        }
    }

    public void UpdateBandwidthSetting(int preset)
    {
        _dataObject = preset;
        SendCommand("ServerBandwidth");
    }

    private DateTime _lastCodecUpdateTime = DateTime.Now;
    // called twice by ToggleSelection :(
    public void UpdateCodecSetting(int codecSettingsIndex)
    {
        // Drops any call within one second of the last accepted one. Because _lastCodecUpdateTime
        // starts at construction, a call in the object's first second is dropped as well.
        if (DateTime.Now - _lastCodecUpdateTime < TimeSpan.FromSeconds(1f))
            return;

        _lastCodecUpdateTime = DateTime.Now;

        _dataObject = codecSettingsIndex;
        SendCommand("CodecPreference");
    }

    public void UpdatePassthroughSetting(bool enabled)
    {
        _dataObject = enabled;
        SendCommand("EnablePassthrough");
    }

    // works with generic index
    public void UpdateColorspaceSetting(int colorspaceIndex)
    {
        _dataObject = colorspaceIndex;
        SendCommand("ColorSpaceOfClient");
    }
    // works with generic index
    public void UpdateWindowModeSetting(int windowMode)
    {
        _dataObject = windowMode;
        SendCommand("WindowMode");
    }

    public void UpdateDepthDataSetting(bool receive)
    {
        _dataObject = receive;
        SendCommand("ReceiveDepthData");
    }

    public void UpdateLoggingSetting(bool enable)
    {
        _dataObject = enable;
        SendCommand("EnableLogging");
    }

    public void UpdateCustomBandwidth(string customBandwidth)
    {
        if(uint.TryParse(customBandwidth, out uint customValue))
        {
            // Sends the Advanced mode first and then the custom rate, each with its own value in
            // _dataObject; non-numeric input sends neither.
            _dataObject = BandwidthSettings.Advanced;
            SendCommand("settings.ServerBandwidth");

            _dataObject = customValue;
            SendCommand("settings.ServerBandwidthKbps");
        }
    }

    public void UpdateControllerType(int type)
    {
        _dataObject = type;
        SendCommand("ControllerType");
    }

    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
    {
        try
        {
            // A value that is not a SettingsHolder is logged and leaves _latestSettings unchanged.
            _latestSettings = (SettingsHolder)value;
        }
        catch (Exception)
        {
            Debug.Log($"[DataConsumerSettingsCommandDispatcher]: {resolvedKeyPath}/{localKeyPath} => {dataChangeType} - {value}");
            return;
        }
    }
}
