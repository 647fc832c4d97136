/*
 * Links a tab button to an entry of an indexed data collection. Each data change at
 * dataReferenceKeyPath stores the entry's index and value in _dataObject and sends a command named
 * after the change type. Clicking the button sends "Activate".
 */
using MixedReality.Toolkit.Data;
using MixedReality.Toolkit.UX;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DataConsumerTabCommandDispatcher : DataConsumerCommandDispatcherBase
{
    [SerializeField] protected PressableButton _button;

    private void OnButtonClickedListener()
    {
        if (!_noDataObjectFound)
        {
            SendCommand("Activate", null);
        }
        // The event system's selection is cleared on every click, even when no command is sent.
        EventSystem.current.SetSelectedGameObject(null);
    }

    protected override void AttachDataConsumer()
    {
        if (!string.IsNullOrWhiteSpace(dataReferenceKeyPath))
        {
            AddKeyPathListener(dataReferenceKeyPath);
        }

        if(_button != null)
        {
            _button.OnClicked.AddListener(OnButtonClickedListener);
        }
    }

    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
    {
        if (localKeyPath == dataReferenceKeyPath)
        {
            _dataObject = KeyValuePair.Create(GetIndexFromPath(resolvedKeyPath), value);
            // The parameter maps the resolved path to this tab's GameObject.
            SendCommand(dataChangeType.ToString(), new Dictionary<string, object>() { { resolvedKeyPath, gameObject } });
        }
    }

    /// <summary>
    /// Reads the number in brackets that follows a data source type in the path; for example,
    /// "tabs[3].title" with the type "tabs" gives 3. It returns -1 when there are no brackets. A
    /// later matching type overrides an earlier one, and non-numeric text inside the brackets gives
    /// 0, because TryParse writes 0 on failure.
    /// </summary>
    private int GetIndexFromPath(string resolvedKeyPath)
    {
        int index = -1;

        foreach (var dataSource in DataSourceTypes)
        {
            int startIndex = resolvedKeyPath.IndexOf(dataSource);
            if (startIndex >= 0)
            {
                int openingIndex = resolvedKeyPath.IndexOf('[', startIndex);
                int closingIndex = resolvedKeyPath.IndexOf(']', startIndex);
                if (openingIndex >= 0 && closingIndex > openingIndex)
                {
                    int.TryParse(resolvedKeyPath.Substring(openingIndex + 1, closingIndex - (openingIndex + 1)), out index);
                }
            }
        }

        return index;
    }
}
