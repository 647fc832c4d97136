/*
 * Switches the panel view mode from the near-interaction setting, listening on that key path under
 * the first data source type and passing the flag to PanelViewModeManager.
 */
using MixedReality.Toolkit.Data;
using System;

public class DataConsumerNearInteractionMode : DataConsumerCustomBase
{
    [UnityEngine.SerializeField]
    private string _keypathForInteractionModeSetting = "NearInteractionModeEnabled";

    [UnityEngine.SerializeField]
    private PanelViewModeManager _panelViewModeManager;

    protected override void AddVariableKeyPathsForComponent(UnityEngine.Component component)
    {
        AddKeyPathListener($"{DataSourceTypes[0]}.{_keypathForInteractionModeSetting}");
    }

    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
    {
        // A null value counts as disabled; a value that is not a bool throws on unboxing.
        _panelViewModeManager.ChangeViewMode(value != null && (bool)value);
    }

    protected override Type[] GetComponentTypes()
    {
        return new Type[] { typeof(PanelViewModeManager) };
    }
}
