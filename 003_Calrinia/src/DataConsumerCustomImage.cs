using MixedReality.Toolkit.Data;
using System;
using UnityEngine;
using UnityEngine.UI;

public class DataConsumerCustomImage : DataConsumerCustomBase
{
    [Tooltip("Key path of where to retrieve icon within the data source data set.")]
    [SerializeField]
    private string keyPath = "icon";

    [SerializeField]
    private Image iconImage;

    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
    {
        if (localKeyPath == keyPath)
        {
            if (value == null)
            {
                Debug.LogError("Value should not be null for resolvedKeyPath " + resolvedKeyPath);
            }
            iconImage.sprite = (Sprite)value;
        }
    }

    /// <summary>
    /// Try to get the best data source for the key path.
    /// </summary>
    /// <param name="resolvedKeyPathPrefix">Key path prefix such as "Buttons".</param>
    /// <param name="localKeyPath">Submodel provided by UX model when the update happened, such as "Icon".</param>
    /// <param name="fullyResolvedKeyPath">Output param with the fully resolved key path.</param>
    protected override IDataSource GetBestDataSourceForKeyPath(string resolvedKeyPathPrefix, string localKeyPath, out string fullyResolvedKeyPath)
    {
        IDataSource fallbackDataSource = null;
        fullyResolvedKeyPath = null;
        // The first source that yields a non-null value for the resolved path wins. Otherwise the
        // first source enumerated is returned even without the value, or null when there are no
        // sources.
        foreach (var dataSource in DataSources.Values)
        {
            if (fallbackDataSource == null)
            {
                fallbackDataSource = dataSource;
            }
            // Typed sources get the prefix applied. Untyped sources are queried with the bare
            // local key path.
            if (dataSource.DataSourceType != null && dataSource.DataSourceType.Length > 0)
            {
                fullyResolvedKeyPath = dataSource.ResolveKeyPath(resolvedKeyPathPrefix, localKeyPath);
            }
            else
            {
                fullyResolvedKeyPath = localKeyPath;
            }
            // A source that throws on lookup counts as lacking the value, and the search moves on.
            try
            {
                if (dataSource.GetValue(fullyResolvedKeyPath) != null)
                {
                    return dataSource;
                }
            }
            catch
            {
                // Exception generated trying to get the value.
            }
        }
        return fallbackDataSource;
    }

    protected override void AddVariableKeyPathsForComponent(Component component)
    {
        iconImage = component as Image;

        AddKeyPathListener(keyPath, null);

    }

    protected override Type[] GetComponentTypes()
    {
        return new[] { typeof(Image) };
    }
}
