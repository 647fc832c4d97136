/*
 * Keeps a toggle button in step with a boolean depth-data setting. Attaching sets the key path
 * prefix and caches the first data source, and each change to the watched key forces the toggle
 * state.
 */
using MixedReality.Toolkit.Data;
using MixedReality.Toolkit.UX;
using System;
using System.Linq;
using UnityEngine;

public class DataConsumerDepthSetting : DataConsumerCustomBase
{
    [SerializeField]
    private string _keypathForDepthData = "ReceiveDepthData";

    protected DataSourceSettings _dataSource;

    [SerializeField]
    protected PressableButton _depthToogle;

    protected override void AttachDataConsumer()
    {
        ResolvedKeyPathPrefix = DataSourceTypes[0];
        _dataSource = DataSources.FirstOrDefault().Value as DataSourceSettings;
    }

    protected override void AddVariableKeyPathsForComponent(Component component)
    {
        AddKeyPathListener(_keypathForDepthData ?? "", null);
    }

    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
    {
        // The value is cast directly to bool, so the watched key must hold a boolean.
        _depthToogle.ForceSetToggled((bool)value);
    }

    protected override Type[] GetComponentTypes()
    {
        return new Type[] { typeof(PressableButton) };
    }
}
