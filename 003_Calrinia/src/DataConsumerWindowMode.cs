/*
 * Watches one key path on the first attached data source and applies each value published there as
 * the screen's full-screen mode. AttachDataConsumer takes the key path prefix and the settings
 * source from the first configured entries. The key path is registered for each component, and
 * ProcessDataChanged acts only when the local path equals the configured setting name.
 */
using MixedReality.Toolkit.Data;
using UnityEngine;
using System;
using System.Linq;

public class DataConsumerWindowMode : DataConsumerCustomBase
{
    /// <summary>
    /// Field containing the KeyPath part that is no controlled by the selected DataSource.
    /// </summary>
    [SerializeField]
    private string _keypathForWindowSetting = "WindowMode";
    protected DataSourceSettings _dataSource;

    protected override void AttachDataConsumer()
    {
        // Only index 0 of DataSourceTypes and the first DataSources entry are used; any further
        // entries are ignored.
        ResolvedKeyPathPrefix = DataSourceTypes[0];
        _dataSource = DataSources.FirstOrDefault().Value as DataSourceSettings;
    }

    protected override void AddVariableKeyPathsForComponent(Component component)
    {
        AddKeyPathListener(_keypathForWindowSetting ?? "");
    }

    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value,
                                             DataChangeType dataChangeType)
    {
        if (localKeyPath.Equals(_keypathForWindowSetting))
        {
            // The value is unboxed straight to FullScreenMode, so it must be that enum or a boxed
            // value of its underlying type, or the cast throws.
            Screen.fullScreenMode = (FullScreenMode)value;
        }
    }

    protected override Type[] GetComponentTypes()
    {
        return new[] { typeof(DataConsumerWindowMode) };
    }
}
