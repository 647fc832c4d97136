/*
 * Serializable enum of nine actions on servers, bookmarks, connections and pending changes.
 */
using System;

[Serializable]
public enum ActionType
{
    AddNewServer,
    DeleteServer,
    UpdateBookmarkedStatus,
    UpdateBookmarkedElement,
    ConnectToServer,
    AddNewBookmark,
    EditBookmark,
    ApplyChanges,
    RevertChanges
}
