/*
 * Keeps a toggle collection in step with the application mode setting. Key paths resolve under the
 * first data source type, and each change selects the toggle at the value's index.
 */
using MixedReality.Toolkit.Data;
using MixedReality.Toolkit.UX;
using System;
using System.Linq;
using UnityEngine;

public class DataConsumerPassthroughSettings : DataConsumerCustomBase
{
    [SerializeField] private string _keypathForCodecPreference = "ApplicationMode";

    protected DataSourceSettings _dataSource;
    [SerializeField] protected ToggleCollection _appModeSettings;
    protected override void AttachDataConsumer()
    {
        ResolvedKeyPathPrefix = DataSourceTypes[0];

        // With no data sources, the default pair's Value is null, so _dataSource stays null.
        _dataSource = DataSources.FirstOrDefault().Value as DataSourceSettings;
    }

    protected override void AddVariableKeyPathsForComponent(Component component)
    {
        AddKeyPathListener(_keypathForCodecPreference ?? "");

    }

    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
    {
        // The toggle index: the int, enum or bool (off 0, on 1) stored at the key path.
        var settingIndex = Convert.ToInt32(value);
        // A null value converts to 0 and so selects the first toggle.
        _appModeSettings.SetSelection(settingIndex, true);
    }

    protected override Type[] GetComponentTypes()
    {
        return new Type[] { typeof(ToggleCollection) };
    }
}
