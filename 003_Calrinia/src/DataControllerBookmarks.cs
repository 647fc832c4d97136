/*
 * Handles bookmark commands by parsing them into ActionType values and logging each action with
 * the first optional parameter; it changes no data. On Awake it looks up the history data source
 * in the provider singleton and keeps it so bookmark flags can be read by key path.
 */
using UnityEngine;
using MixedReality.Toolkit.Data;
using System.Collections.Generic;
using System.Linq;
using System;

public class DataControllerBookmarks : DataControllerGOBase
{
    private Dictionary<string, IDataSource> _dataSourcesOut = new Dictionary<string, IDataSource>();
    [SerializeField]
    private string _historyDataSourceType = "history";
    [SerializeField]
    private DataSourceHistory _historyDataSource;

    void Awake()
    {
        FindAndAssignDataSources();
    }

    private void FindAndAssignDataSources()
    {
        FindDataSourcesInSingleton(new string[] { _historyDataSourceType }, _dataSourcesOut);
        // First throws when the singleton was not initialized or offers no source of this type,
        // because the dictionary then has no matching key; a source of another class becomes null
        // through the as-cast.
        _historyDataSource = _dataSourcesOut.First(s => s.Key == _historyDataSourceType).Value as DataSourceHistory;
    }

    public override void ProcessCommand(string command, object data, Dictionary<string, object> optionalParameters = null)
    {
        if (Enum.TryParse(typeof(ActionType), command, out object action))
        {
            // Needs optionalParameters with at least one entry: null or an empty dictionary throws
            // here before anything is logged.
            Debug.Log($"[DataControllerBookmarks]: {action}\n{optionalParameters.Values.First()}");
        }
        else
        {
            Debug.Log("[DataControllerBookmarks]:  Could not parse " + command);
        }
    }

    protected void FindDataSourcesInSingleton(string[] dataSourceTypes, Dictionary<string, IDataSource> dataSourcesInOut)
    {
        if (DataSourceProviderSingleton.IsInitialized)
        {
            AddDataSourcesFromProvider(DataSourceProviderSingleton.Instance, dataSourceTypes, dataSourcesInOut);
        }
    }

    private void AddDataSourcesFromProvider(IDataSourceProvider dataSourceProvider, string[] dataSourceTypes,
                                            Dictionary<string, IDataSource> dataSourcesInOut)
    {
        // loop through all data sources
        foreach (string dataSourceType in dataSourceProvider.GetDataSourceTypes())
        {
            // if no filter is desired, or if a desired data source type
            if (dataSourceTypes == null || dataSourceTypes.Length == 0 || dataSourceTypes.Contains(dataSourceType))
            {
                // add data source to outgoing dictionary, if the key does not yet exist
                if (!dataSourcesInOut.ContainsKey(dataSourceType))
                {
                    // Keys already in the dictionary keep their source, so repeated calls never
                    // replace earlier entries; a null or empty filter takes every type the
                    // provider lists.
                    dataSourcesInOut[dataSourceType] = dataSourceProvider.GetDataSource(dataSourceType);
                }
            }
        }
    }

    /// <summary>
    /// Builds the key path from the given prefix, e.g. prefix "42" gives "42.isBookmarked", and
    /// unboxes the result, so a value that is not a bool throws.
    /// </summary>
    private bool IsRelativeHistoryElementBookmarked(string ResolvedKeyPathPrefix)
    {
        var keypath = ResolvedKeyPathPrefix + ".isBookmarked";
        return (bool)_historyDataSource.GetValue(keypath);
    }
}
