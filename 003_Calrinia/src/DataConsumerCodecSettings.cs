/*
 * Binds a ToggleCollection of codec choices to a settings data source. On attach, it takes the
 * first data source as settings and, for a device name containing "HoloLens", hides the toggles
 * whose names contain "AV". It listens on one key path, and each change to that value selects the
 * toggle at the matching index.
 */
using System;
using System.Linq;
using MixedReality.Toolkit.UX;
using MixedReality.Toolkit.Data;
using UnityEngine;

public class DataConsumerCodecSettings : DataConsumerCustomBase
{
    [SerializeField]
    private string _keypathForCodecPreference = "CodecPreference";
    
    protected DataSourceSettings _dataSource;
    [SerializeField] protected ToggleCollection _codecSettings;

    protected override void AttachDataConsumer()
    {
        // The key path prefix comes from the first configured data source type.
        ResolvedKeyPathPrefix = DataSourceTypes[0];

        _dataSource = DataSources.FirstOrDefault().Value as DataSourceSettings;

        // Toggles are hidden only while the key path keeps its default value and a device name is
        // present.
        if (_keypathForCodecPreference.Equals("CodecPreference"))
        {
            if (_dataSource.CurrentSettings.DeviceName.Length > 0)
            {
                // hide unrequired common UI elements
                if (_dataSource.CurrentSettings.DeviceName.Contains("HoloLens", StringComparison.OrdinalIgnoreCase)
                    || !IsThisDeviceQuest3OrDesktop())
                {
                    foreach (var toggle in _codecSettings.Toggles)
                    {
                        if (toggle.name.Contains("AV", StringComparison.OrdinalIgnoreCase))
                        {
                            toggle.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }

    protected override void AddVariableKeyPathsForComponent(Component component)
    {
        AddKeyPathListener(_keypathForCodecPreference ?? "", null);
    }

    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath,
        string localKeyPath, object value, DataChangeType dataChangeType)
    {
        // The value must be a boxed int, and the selection changes only when it differs from the
        // current index.
        var codecIndex = (int)value;

        if (_codecSettings.CurrentIndex != codecIndex)
        {
            _codecSettings.SetSelection(codecIndex, true);
        }
    }

    protected override Type[] GetComponentTypes()
    {
        return new[] { typeof(ToggleCollection) };
    }

    private bool IsThisDeviceQuest3OrDesktop()
    {
        return true;
    }
    
}
