/*
 * Turns button presses on a history row into commands for the history data controller, tagged with
 * the row's element id. ProcessDataChanged records the id and looks up the matching
 * HistoryElement. ButtonClicked uses that element to ask for confirmation before a bookmark is
 * removed. On attach, the scroll rect is handed to the history controller.
 */
using Calrinia.Stream.Utils;
using MixedReality.Toolkit.Data;
using MixedReality.Toolkit.UX;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DataConsumerHistoryCommandDispatcher : DataConsumerCommandDispatcherBase
{
    [SerializeField] private ScrollRect _scrollRect;

    /// <summary>
    /// The element id received through dataReferenceKeyPath; its string form serves as both the
    /// lookup key and the command parameter key.
    /// </summary>
    private ulong _id;

    protected override void AttachDataConsumer()
    {
        if (!string.IsNullOrWhiteSpace(dataReferenceKeyPath))
        {
            AddKeyPathListener(dataReferenceKeyPath);
        }

        try
        {
            (GetBestDataSource("data").DataController as DataControllerHistory).BookmarksScrollRect = _scrollRect;
        }
        catch (Exception e)
        {
            Debug.LogError($"[DataConsumerHistoryCommandDispatcher]: {e.Message}");
            throw;
        }
    }

    public void ButtonClicked(int actionTypeAsInt)
    {
        // The int comes from a UI event and is cast without a range check, so values outside the
        // listed cases fall through to the default branch.
        var type = (ActionType)actionTypeAsInt;

        switch (type)
        {
            case ActionType.UpdateBookmarkedStatus:
                if (_dataObject != null)
                {
                    // Removing a bookmark asks for confirmation first, while adding one sends the
                    // command at once.
                    if ((_dataObject as HistoryElement).IsBookmarked)
                        ShowConfirmationDialog("Warning!", $"You are about to remove this element from bookmarks.\nAre you sure ?");
                    else
                        SendCommandWithOptionalParams(type);
                }
                break;
            case ActionType.DeleteServer:
                SendCommandWithOptionalParams(type);
                break;
            case ActionType.EditBookmark:
            case ActionType.ApplyChanges:
            case ActionType.RevertChanges:
                SendCommandWithOptionalParams(type);
                break;
            case ActionType.AddNewServer:
            case ActionType.ConnectToServer:
            default:
                // These commands are sent without parameters.
                SendCommand(type.ToString(), null);
                break;
        }
    }

    private void SendCommandWithOptionalParams(ActionType actionType)
    {
        var buttonClickGameObjectDictionary = new Dictionary<string, object>();
        // Maps the element id string to this row's GameObject, so the command carries which row
        // sent it.
        buttonClickGameObjectDictionary.Add(_id.ToString(), gameObject);
        SendCommand(actionType.ToString(), buttonClickGameObjectDictionary);
    }

    public void ShowConfirmationDialog(string header, string message)
    {
        DialogHandler.Instance.Get()
                              .SetHeader(header)
                              .SetBody(message)
                              .SetNegative("No", args =>
                              {
                                  Debug.Log("Reverted changes");
                              })
                              .SetPositive("Yes", (args) =>
                              {
                                  // Only "Yes" sends the bookmark update; "No" only logs.
                                  SendCommandWithOptionalParams(ActionType.UpdateBookmarkedStatus);
                              })
                              .Show();
    }

    protected override void ProcessDataChanged(IDataSource dataSource, string resolvedKeyPath, string localKeyPath, object value, DataChangeType dataChangeType)
    {
        // Skips notifications whose resolved path is just the data source type.
        if (localKeyPath == dataReferenceKeyPath && resolvedKeyPath != dataSource.DataSourceType)
        {
            try
            {
                // Unboxing needs a boxed ulong, so any other type throws and is logged, leaving
                // the previous id and object in place.
                _id = (ulong)value;
                _dataObject = dataSource.GetValue(_id.ToString());
            }
            catch (Exception e)
            {
                Debug.Log($"[DataConsumerHistoryCommandDispatcher]: {e.Message}");
            }
        }
    }
}
