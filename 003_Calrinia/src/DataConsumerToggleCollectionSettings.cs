/*
 * Drives a settings toggle collection from one key path, by default the codec preference. On
 * attach it resolves the settings data source, and for the codec key path it hides toggles for
 * codecs the support checks reject. Only the first data change is applied. A
 * SimulatedControllerType maps to its position in _controllerTypesInOrder, and any other value
 * converts directly to a toggle index.
 */
using MixedReality.Toolkit.Data;
using MixedReality.Toolkit.UX;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DataConsumerToggleCollectionSettings : DataConsumerCustomBase
{
    [SerializeField] private string _keypath = KEYPATH_FOR_CODEC_PREFERENCE;
    private const string KEYPATH_FOR_CODEC_PREFERENCE = "CodecPreference";

    protected DataSourceSettings _dataSource;
    [SerializeField] protected ToggleCollection _settingsToggles;

    /// <summary>
    /// The position of each controller type must match its toggle's index; for example, QuestPro
    /// selects toggle 4.
    /// </summary>
    private List<SimulatedControllerType> _controllerTypesInOrder = new()
    {
        SimulatedControllerType.Quest3,
        SimulatedControllerType.Quest2,
        SimulatedControllerType.Meta_Quest_3S,
        SimulatedControllerType.MagicLeap2,
        SimulatedControllerType.QuestPro,
        SimulatedControllerType.Lenovo_VRX,
        SimulatedControllerType.Pico_4_Ultra,
        SimulatedControllerType.HTC_Vive_Focus_3,
        SimulatedControllerType.HTC_Vive_Focus_Vision
    };
    private bool _isInitialized;

    protected override void AttachDataConsumer()
    {
        if (DataSourceTypes == null || DataSourceTypes.Count() == 0)
            return;

        ResolvedKeyPathPrefix = DataSourceTypes.FirstOrDefault();

        _dataSource = DataSources.FirstOrDefault().Value as DataSourceSettings;
        // Without a settings source or a device name, codec filtering is skipped.
        if (_dataSource == null || string.IsNullOrEmpty(_dataSource.CurrentSettings.DeviceName))
            return;

        if (_keypath.Equals(KEYPATH_FOR_CODEC_PREFERENCE))
        {
            DisableUnsupportedCodecOptions();
        }
    }

    protected override void AddVariableKeyPathsForComponent(Component component)
    {
        AddKeyPathListener(_keypath);
    }

    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
    {
        if (_isInitialized)
            return;

        // The flag is set before the index is checked, so both later changes and an unmapped first
        // value leave the selection as it is.
        _isInitialized = true;

        int index;
        if (value is SimulatedControllerType controllerType)
            index = _controllerTypesInOrder.IndexOf(controllerType);
        else
            index = Convert.ToInt32(value);

        if (index < 0)
            return;

        // SetSelection is skipped when that toggle is already selected.
        if(_settingsToggles.CurrentIndex != index)
            _settingsToggles.SetSelection(index, true);
    }

    protected override Type[] GetComponentTypes()
    {
        return new Type[] { typeof(ToggleCollection) };
    }

    #region FilterDisallowedCodecForSystem

    private bool IsAV1Supported()
    {
        return false;
    }

    private bool IsH264Supported()
    {
        return true;
    }

    private bool Is10BitSupported()
    {
        return true;
    }

    private void DisableUnsupportedCodecOptions()
    {
        // Collects the name fragments of toggles to hide; since the checks above return fixed
        // values, only "AV1" is added.
        var disallowedOptions = new List<string>();

        if (!IsH264Supported())
            disallowedOptions.Add("H264");

        if (!IsAV1Supported())
            disallowedOptions.Add("AV1");

        if (!Is10BitSupported())
            disallowedOptions.Add("10Bit");

        if (disallowedOptions.Count == 0)
            return;

        DisableTogglesWithNames(disallowedOptions);
    }

    /// <summary>
    /// Hides each toggle whose GameObject name contains any of the fragments, ignoring case by
    /// default; for example, "CodecAV1" matches "AV1".
    /// </summary>
    private void DisableTogglesWithNames(List<string> filteredNames, StringComparison comparisonType = StringComparison.OrdinalIgnoreCase)
    {
        if (_settingsToggles == null || _settingsToggles.Toggles == null)
        {
            return;
        }

        foreach (var toggle in _settingsToggles.Toggles)
        {
            if (filteredNames.Any(name => toggle.name.Contains(name, comparisonType)))
            {
                toggle.gameObject.SetActive(false);
            }
        }
    }

    #endregion

    private bool IsDeviceHoloLens2()
    {
        return false;
    }

    private bool IsDeviceHtc()
    {
        return false;
    }

    private bool IsDevicePICO()
    {
        return false;
    }

    private bool IsDeviceHtcViveFocus()
    {
        return false;
    }

    private bool IsDeviceQuest3()
    {
        return false;
    }

    private bool IsDeviceQuest3S()
    {
        return false;
    }

    private bool IsDeviceQuest2()
    {
        return false;
    }

    private bool IsDeviceQuestPro()
    {
        return false;
    }

    private bool IsDeviceVRX()
    {
        return false;
    }

    private bool IsDeviceMagicLeap2()
    {
        return false;
    }

    private string GetDeviceName()
    {
        // Returns an empty string when no data source is set.
        return _dataSource?.CurrentSettings.DeviceName ?? string.Empty;
    }

    private bool ContainsDeviceName(string keyword)
    {
        // Case-insensitive substring test against the device name.
        return GetDeviceName().Contains(keyword, StringComparison.OrdinalIgnoreCase);
    }
}
