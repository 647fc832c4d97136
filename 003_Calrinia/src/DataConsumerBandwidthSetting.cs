/*
 * Binds a toggle collection to an integer bandwidth value from a settings data source: it listens
 * on a single key path and, when the value there changes, selects the toggle at that index.
 */
using MixedReality.Toolkit.Data;
using MixedReality.Toolkit.UX;
using System;
using System.Linq;
using UnityEngine;

public class DataConsumerBandwidthSetting : DataConsumerCustomBase
{
    [SerializeField]
    private string _keypathForBandwidthSetting = "ServerBandwidth";

    [SerializeField]
    protected ToggleCollection _bandwidthSettings;

    /// <summary>
    /// The enum value cast to int serves as the toggle index of the advanced option.
    /// </summary>
    private int _advancedSettingsAsInt = (int)BandwidthSettings.Advanced; // This is based on the Toggle Index .
    
    protected DataSourceSettings _dataSource;

    protected override void AttachDataConsumer()
    {
        // Uses the first data source type as the key path prefix; the first data source becomes
        // null here if it is not a DataSourceSettings.
        ResolvedKeyPathPrefix = DataSourceTypes[0];
        _dataSource = DataSources.FirstOrDefault().Value as DataSourceSettings;
    }

    protected override void AddVariableKeyPathsForComponent(Component component)
    {
        // A null key path is registered as the empty string.
        AddKeyPathListener(_keypathForBandwidthSetting ?? "", null);
    }

    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
    {
        if (localKeyPath.Equals(_keypathForBandwidthSetting))
        {
            // The value must be a boxed int; any other type makes this cast throw.
            int processedValue = (int)value;
            _bandwidthSettings.SetSelection(processedValue, true);
        }
    }

    protected override Type[] GetComponentTypes()
    {
        return new Type[1] { typeof(DataConsumerBandwidthSetting) };
    }
}
