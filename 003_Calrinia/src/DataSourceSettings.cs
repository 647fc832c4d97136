/*
 * Keeps the app's settings as one SettingsHolder object and exposes each of its public fields as a
 * keypath of prefix plus field name. InitializeDataSource loads the object from the JSON text held
 * by IOUtilities, or falls back to defaults, then copies every field into the keypath store inside
 * one change set. Writes through SetValue set the matching field by reflection, update the store
 * and save to file. A bandwidth preset rewrites ServerBandwidthKbps from a table chosen by codec,
 * and a codec change refreshes the three preset values shown to the user.
 */
using MixedReality.Toolkit;
using MixedReality.Toolkit.Data;
using System;
using System.Reflection;
using TMPro;
using UnityEngine;

public class DataSourceSettings : DataSourceGOBase
{
    /// <summary>
    /// These three keys hold display values and are stored without the prefix; SetValue sends them
    /// straight to the base store without touching SettingsHolder or saving.
    /// </summary>
    private readonly string _highPresetValuePath = "HighPresetValue";
    private readonly string _mediumPresetValuePath = "MediumPresetValue";
    private readonly string _lowPresetValuePath = "LowPresetValue";

    /// <summary>
    /// Kbps per preset when the codec is anything but H265; for example, Medium gives 15000.
    /// </summary>
    [SerializeField]
    private static SortedSerializableDictionary<BandwidthSettings, uint> _lowNeedBandwidthPresetsValueLookup = new SortedSerializableDictionary<BandwidthSettings, uint>()
    {
        { BandwidthSettings.Low,    10000u },
        { BandwidthSettings.Medium, 15000u },
        { BandwidthSettings.High,   20000u }
    };
    /// <summary>
    /// Kbps per preset when the codec is H265; for example, Medium gives 36000. Neither table has
    /// an Advanced entry, so indexing either with it would throw KeyNotFoundException.
    /// </summary>
    [SerializeField]
    private static SortedSerializableDictionary<BandwidthSettings, uint> _highNeedBandwidthPresetsValueLookup = new SortedSerializableDictionary<BandwidthSettings, uint>()
    {
        { BandwidthSettings.Low,    20000u },
        { BandwidthSettings.Medium, 36000u },
        { BandwidthSettings.High,   50000u }
    };

    /// <summary>
    /// The current settings values
    /// </summary>
    [SerializeField]
    public SettingsHolder CurrentSettings { get; private set; }

    [SerializeField]
    protected DataControllerGOBase _controller;
    public override IDataSource AllocateDataSource()
    {
        return new DataSourceObjects();
    }

    protected override void InitializeDataSource()
    {
        // Begin and End bracket every keypath write made during initialization into one change
        // set.
        DataChangeSetBegin();

        DataController = _controller;
        //If we don't initialize the settings we can crash the app.
        InitializeSettingsObject();

        DataChangeSetEnd();
    }

    private void InitializeSettingsObject()
    {
        //Try to retrieve data from json file
        if (TryToRetrieveSavedSettings(out SettingsHolder settings))
        {
            CurrentSettings = settings;
        }
        //If failed to retrieve them we allocate a new settings object
        else
        {
            // Defaults used when no saved settings can be read, among them Medium bandwidth, Gamma
            // color space, the Quest 3 controller and H264.
            CurrentSettings = new SettingsHolder(9999, 15, false, false, BandwidthSettings.Medium, false, ColorSpaceSetting.Gamma, SimulatedControllerType.Quest3, FullScreenMode.ExclusiveFullScreen, 36000, CodecSettings.H264, "");
        }

        InitializeKeypaths();

        // One notification covers every keypath just written.
        NotifyAllChanged(DataChangeType.DatumAdded, null);
    }

    /// <summary>
    /// Populates the settings keypaths
    /// </summary>
    private void InitializeKeypaths()
    {
        // dataSourceType is the prefix, so a field named CodecPreference ends up at
        // "<prefix>.CodecPreference".
        string sourcePrefix = dataSourceType;
        string resolvedKeyPath;

        // GetFields with no flags returns only public fields, so only those get a keypath.
        FieldInfo[] fields = typeof(SettingsHolder).GetFields();

        foreach (FieldInfo field in fields)
        {
            resolvedKeyPath = sourcePrefix + "." + field.Name;
            // Each write goes through the overridden SetValue, which assigns the field its own
            // value back and calls SaveDataToFile, so initialization saves once per field.
            SetValue(resolvedKeyPath, field.GetValue(CurrentSettings));
        }

        UpdatePresetValueTexts();
    }
    /// <summary>
    /// With isAtomicChange false, the caller's open change set carries the writes, as during
    /// initialization; with true, the method opens and closes its own set and then notifies each
    /// preset key itself.
    /// </summary>
    private void UpdatePresetValueTexts(bool isAtomicChange = false)
    {
        if (isAtomicChange)
        {
            DataChangeSetBegin();
        }

        // H265 selects the higher table, and any other codec the lower one. Example: with H265,
        // the High, Medium and Low keys get 50000, 36000 and 20000.
        bool isCodecSettingHigh = CurrentSettings.CodecPreference == CodecSettings.H265;

        SetValue(_highPresetValuePath ?? "", isCodecSettingHigh ? _highNeedBandwidthPresetsValueLookup[BandwidthSettings.High] : _lowNeedBandwidthPresetsValueLookup[BandwidthSettings.High]);
        SetValue(_mediumPresetValuePath ?? "", isCodecSettingHigh ? _highNeedBandwidthPresetsValueLookup[BandwidthSettings.Medium] : _lowNeedBandwidthPresetsValueLookup[BandwidthSettings.Medium]);
        SetValue(_lowPresetValuePath ?? "", isCodecSettingHigh ? _highNeedBandwidthPresetsValueLookup[BandwidthSettings.Low] : _lowNeedBandwidthPresetsValueLookup[BandwidthSettings.Low]);

        if (!isAtomicChange)
        {
            return;
        }

        DataChangeSetEnd();

        NotifyDataChanged(_highPresetValuePath ?? "", (isCodecSettingHigh ? _highNeedBandwidthPresetsValueLookup[BandwidthSettings.High] : _lowNeedBandwidthPresetsValueLookup[BandwidthSettings.High]), dataChangeType: DataChangeType.DatumModified);
        NotifyDataChanged(_mediumPresetValuePath ?? "", (isCodecSettingHigh ? _highNeedBandwidthPresetsValueLookup[BandwidthSettings.Medium] : _lowNeedBandwidthPresetsValueLookup[BandwidthSettings.Medium]), dataChangeType: DataChangeType.DatumModified);
        NotifyDataChanged(_lowPresetValuePath ?? "", isCodecSettingHigh ? _highNeedBandwidthPresetsValueLookup[BandwidthSettings.Low] : _lowNeedBandwidthPresetsValueLookup[BandwidthSettings.Low], dataChangeType: DataChangeType.DatumModified);

    }

    public override object GetValue(string resolvedKeyPath)
    {
        // An exact match with the prefix returns the whole SettingsHolder instance, which
        // ConnectionManager casts to read several settings at once.
        if (resolvedKeyPath.Equals(dataSourceType))
        {
            return CurrentSettings;
        }

        return base.GetValue(resolvedKeyPath);
    }

    public override void SetValue(string resolvedKeyPath, object newValue, bool isAtomicChange = false)
    {
        // A key with a dot takes its second segment as the field name, so
        // "settings.CodecPreference" gives "CodecPreference"; segments after the second are
        // ignored. A key without a dot is used as is and gets the prefix when stored below.
        string settingKey = resolvedKeyPath;
        bool containsDataSourceType = resolvedKeyPath.Contains('.');
        if (containsDataSourceType)
        {
            settingKey = resolvedKeyPath.Split('.')[1];
        }

        if (settingKey.Equals(_highPresetValuePath))
        {
            base.SetValue(settingKey ?? "", newValue, isAtomicChange);
            return;
        }
        else if (settingKey.Equals(_mediumPresetValuePath))
        {
            base.SetValue(settingKey ?? "", newValue, isAtomicChange);
            return;
        }
        else if (settingKey.Equals(_lowPresetValuePath))
        {
            base.SetValue(settingKey ?? "", newValue, isAtomicChange);
            return;
        }

        // An unknown field name makes GetField return null and the assignment throw, and a value
        // of the wrong type makes FieldInfo.SetValue throw; either is logged and rethrown to the
        // caller.
        try
        {
            //Change the actual setting value
            typeof(SettingsHolder).GetField(settingKey).SetValue(CurrentSettings, newValue);

            if (containsDataSourceType)
            {
                base.SetValue(resolvedKeyPath, newValue, isAtomicChange);
            }
            else
            {
                base.SetValue(dataSourceType + "." + resolvedKeyPath, newValue, isAtomicChange);
            }

            if (settingKey.Equals("ServerBandwidth"))
            {
                // The cast needs newValue to be a boxed BandwidthSettings.
                BandwidthSettings bandwidthPreset = (BandwidthSettings)newValue;
                uint valueToSet = CurrentSettings.ServerBandwidthKbps;
                // Advanced keeps the current ServerBandwidthKbps and returns before the file save
                // below.
                if (bandwidthPreset == BandwidthSettings.Advanced)
                {
                    return;
                }

                if (CurrentSettings.CodecPreference == CodecSettings.H265)
                {
                    valueToSet = _highNeedBandwidthPresetsValueLookup[bandwidthPreset];
                }
                else
                {
                    valueToSet = _lowNeedBandwidthPresetsValueLookup[bandwidthPreset];
                }

                // The base write below goes to the store directly, so it does not pass back
                // through this override.
                CurrentSettings.ServerBandwidthKbps = valueToSet;
                //We are changing ServerBandwidthKbps, this value is going to update the actual user interface
                base.SetValue("settings.ServerBandwidthKbps", valueToSet, true);

            }
            else if (settingKey.Equals("CodecPreference"))
            {
                // A codec change swaps which table feeds the three preset display values;
                // ServerBandwidthKbps itself is left unchanged.
                UpdatePresetValueTexts(isAtomicChange: true);
            }

            // Every successful field write, except the Advanced case, is persisted at once.
            IOUtilities.Instance.SaveDataToFile();
        }
        catch (Exception ex)
        {
            Debug.LogError($"[{nameof(DataSourceSettings)}]: {ex.Message}");
            throw;
        }
    }

    private bool TryToRetrieveSavedSettings(out SettingsHolder retrievedSettings)
    {
        //Try to get the loaded settings
        string loadedSettings = IOUtilities.Instance.LoadedSettings;

        // Null or empty text means nothing was loaded; JSON that fails to parse also yields false,
        // so the caller falls back to defaults.
        if (!string.IsNullOrEmpty(loadedSettings))
        {
            try
            {
                retrievedSettings = (SettingsHolder)JsonUtility.FromJson(loadedSettings, typeof(SettingsHolder));

                if (retrievedSettings is not null)
                    return true;
                return false;
            }
            catch (Exception)
            {

                retrievedSettings = null;
                return false;
            }
        }

        retrievedSettings = null;
        return false;
    }

    internal string GetSettingsSerialized()
    {
        // Produces JSON in the form TryToRetrieveSavedSettings reads back with JsonUtility.
        return JsonUtility.ToJson(CurrentSettings);
    }
}
