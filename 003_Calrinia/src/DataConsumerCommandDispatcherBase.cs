using MixedReality.Toolkit.Data;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Sends commands to the data controller, each carrying the data object: the value at
/// dataReferenceKeyPath (or what a subclass puts there).
/// </summary>
public abstract class DataConsumerCommandDispatcherBase : DataConsumerCommandDispatcher
{
    /// <summary>
    /// True until a data object is known, so a command would carry nothing.
    /// </summary>
    protected bool _noDataObjectFound => _dataObject == null;

    protected override void SendCommand(string command, Dictionary<string, object> optionalParameters = null)
    {
        // A command is one change set of the dispatcher's sources: lists redraw once it is done, so
        // the row that sent it keeps its data while the controller works.
        var sources = DataSources.Values.Distinct().ToList();
        sources.ForEach(source => source.DataChangeSetBegin());
        try
        {
            base.SendCommand(command, optionalParameters);
        }
        finally
        {
            sources.ForEach(source => source.DataChangeSetEnd());
        }
    }
}
