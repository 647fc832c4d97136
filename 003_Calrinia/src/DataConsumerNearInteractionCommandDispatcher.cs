/*
 * Relays a near-interaction toggle to the data controller: it listens on the setting's key path
 * under the first data source type, and UpdatenearInteractionModeSetting stores the new bool in
 * _dataObject before sending "NearInteractionModeEnabled".
 */
using MixedReality.Toolkit.Data;
using System.Linq;
using UnityEngine;

public class DataConsumerNearInteractionCommandDispatcher : DataConsumerCommandDispatcher
{
    protected override void AttachDataConsumer()
    {
        if (!string.IsNullOrWhiteSpace(dataReferenceKeyPath))
        {
            AddKeyPathListener($"{DataSourceTypes[0]}.{dataReferenceKeyPath}");
            DataController = DataSources.First().Value.DataController;
        }
    }

    public void UpdatenearInteractionModeSetting(bool enabled)
    {
        _dataObject = enabled;
        SendCommand("NearInteractionModeEnabled");
    }
}
