using MixedReality.Toolkit.Data;
using System;
using UnityEngine;

/// <summary>
/// Base of the app's consumers: each one names the components it binds, the key paths it listens
/// to for each of them and what it does with a changed value.
/// </summary>
public abstract class DataConsumerCustomBase : DataConsumerGOBase
{
    protected abstract override Type[] GetComponentTypes();

    protected abstract override void AddVariableKeyPathsForComponent(Component component);

    protected abstract override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType);
}
