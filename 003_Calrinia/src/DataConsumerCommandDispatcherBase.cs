using MixedReality.Toolkit.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Sends commands to the data controller, each carrying the data object: the value at
/// dataReferenceKeyPath (or what a subclass puts there).
/// </summary>
public abstract class DataConsumerCommandDispatcherBase : DataConsumerGOBase
{
    [Tooltip("Key path of the value that is sent with every command.")]
    [SerializeField]
    protected string dataReferenceKeyPath;

    protected object _dataObject;

    /// <summary>
    /// True until a data object is known, so a command would carry nothing.
    /// </summary>
    protected bool _noDataObjectFound => _dataObject == null;

    protected override void AttachDataConsumer()
    {
        if (!string.IsNullOrWhiteSpace(dataReferenceKeyPath))
        {
            AddKeyPathListener(dataReferenceKeyPath);
        }
    }

    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
    {
        if (localKeyPath == dataReferenceKeyPath)
        {
            _dataObject = value;
        }
    }

    protected void SendCommand(string command, Dictionary<string, object> optionalParameters)
    {
        if (DataController == null)
        {
            Debug.LogWarning($"[{GetType().Name}]: No data controller for command {command}");
            return;
        }
        // A command is one change set of the dispatcher's sources: lists redraw once it is done, so
        // the row that sent it keeps its data while the controller works.
        var sources = DataSources.Values.Distinct().ToList();
        sources.ForEach(source => source.DataChangeSetBegin());
        try
        {
            DataController.ProcessCommand(command, _dataObject, optionalParameters);
        }
        finally
        {
            sources.ForEach(source => source.DataChangeSetEnd());
        }
    }
}
