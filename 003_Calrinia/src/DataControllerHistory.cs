/*
 * Turns history and bookmark UI commands into edits of the shared history data source, which it
 * finds in the provider singleton on Awake and registers itself with as controller. ProcessCommand
 * parses the command into an ActionType and takes the sending GameObject from the first optional
 * parameter, parsing its name as the list index. It then dispatches to helpers that look servers
 * up by address and port and toggle fields such as IsBookmarked, Label, IsTrackedInHistory and
 * LastConnection. Edit commands go through bookmark consumer components on the sender and may
 * rebuild layouts and scroll the bookmark list once the frame ends.
 */
using MixedReality.Toolkit.Data;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using System.Collections;
using UnityEngine.UI;

public class DataControllerHistory : DataControllerGOBase
{
    private Dictionary<string, IDataSource> _dataSourcesOut = new Dictionary<string, IDataSource>();
    [SerializeField]
    private string _historyDataSourceType = "history";
    [SerializeField]
    private DataSourceHistory _historyDataSource;

    [SerializeField]
    private ConnectionManager _connectionManager;

    /// <summary>
    /// Assigned from outside; while it is null, UpdateBookmarkedStatus skips the immediate layout
    /// rebuild.
    /// </summary>
    public RectTransform ContentScrollView { get; set; }

    // Available only for bookmark manual scrolling
    public ScrollRect BookmarksScrollRect { get; set; }

    void Awake()
    {
        FindAndAssignDataSources();
    }

    private void FindAndAssignDataSources()
    {
        FindDataSourcesInSingleton(new string[] { _historyDataSourceType }, _dataSourcesOut);
        _historyDataSource = _dataSourcesOut.First(s => s.Key == _historyDataSourceType).Value as DataSourceHistory;
        // Throws if no DataSourceHistory was found, since First throws on no match and the as-cast
        // yields null for any other source class.
        _historyDataSource.DataController = this;
    }

    public override void ProcessCommand(string command, object data, Dictionary<string, object> optionalParameters = null)
    {
        if (Enum.TryParse(typeof(ActionType), command, out object action))
        {
            var actionType = (ActionType)action;
            // -1 means no list position; it stays -1 when no optional parameters arrive or when
            // reading them fails.
            int itemIndex = -1;
            GameObject sender = gameObject;
            if (optionalParameters != null)
            {
                try
                {
                    // The sender's name must be its integer index, e.g. a row named "3" gives
                    // itemIndex 3; a failed cast or a non-numeric name is only logged, and sender
                    // keeps whatever was assigned before the failure.
                    sender = (GameObject)optionalParameters.Values.First();
                    itemIndex = int.Parse(sender.name);
                }
                catch (Exception e)
                {
                    Debug.LogError("[DataControllerHistory]: " + e.Message);
                }
            }

            // Fallback used when data is not a HistoryElement: empty address, port 0 and no last
            // connection, so it is neither bookmarked nor tracked, and it gets a freshly generated
            // ID.
            var element = new HistoryElement(string.Empty, 0, 0);
            if (data is HistoryElement dataElement)
            {
                element = dataElement;
            }

            switch (actionType)
            {
                case ActionType.AddNewServer:
                    AddServer(element);
                    break;
                case ActionType.DeleteServer:
                    // Always sets IsTrackedInHistory to false instead of toggling it.
                    ChangeTrackedStatusOfServer(element, false, itemIndex);
                    break;
                case ActionType.UpdateBookmarkedStatus:
                    // An unbookmarked element opens inline edit mode on the sender so a label can
                    // be typed; an already bookmarked one is flipped to unbookmarked at once.
                    if (!element.IsBookmarked)
                    {
                        // Requires the sender taken from the optional parameters to carry a
                        // DataConsumerHistoryBookmarked component.
                        sender.GetComponent<DataConsumerHistoryBookmarked>().StartEditMode(element);
                        if (ContentScrollView != null)
                        {
                            // Rebuilds the layout now so the expanded row has its final size
                            // within this frame.
                            LayoutRebuilder.ForceRebuildLayoutImmediate(ContentScrollView);
                        }
                    }
                    else
                    {
                        ChangeBookmarkStatusOfServer(element, itemIndex);
                    }
                    break;
                case ActionType.UpdateBookmarkedElement:
                    UpdateBookmarkedServer(element);
                    break;
                case ActionType.ConnectToServer:
                    TryingToConnectToServer(element);
                    // The attempt is recorded in history first, then the connection string is
                    // formed as address, a colon and the port.
                    _connectionManager.Connect($"{element.Address}:{element.Port}");
                    break;
                case ActionType.AddNewBookmark:
                    // Marking the element bookmarked before AddServer stores a new address and
                    // port as a bookmark; for a known pair AddServer only deals with time stamps
                    // and labels.
                    element.IsBookmarked = true;
                    AddServer(element);
                    if (BookmarksScrollRect != null)
                    {
                        LayoutRebuilder.ForceRebuildLayoutImmediate(BookmarksScrollRect.GetComponent<RectTransform>());
                    }
                    // Scrolling is deferred to end of frame so it runs after the layout rebuild
                    // above.
                    StartCoroutine(ScrollBookmarksToTheBottomNextFrame());
                    break;
                case ActionType.EditBookmark:
                    sender.GetComponent<DataConsumerBookmarkedElement>().StartEditMode();
                    break;
                case ActionType.ApplyChanges:
                {
                    // The sender is either a bookmark-list row with DataConsumerBookmarkedElement
                    // or a history row with DataConsumerHistoryBookmarked; each has its own
                    // edit-mode exit.
                    if (sender.TryGetComponent(out DataConsumerBookmarkedElement bookmarkedElement))
                    {
                        // Passing false keeps the edits and returns the edited element.
                        var editedElement = bookmarkedElement.StopEditMode(false);
                        if (_historyDataSource.DoesServerExist(editedElement, out HistoryElement existingElement))
                        {
                            // A stored entry matches the edit and has a different label: it takes
                            // the edited label and becomes a bookmark if it was not one yet.
                            if (existingElement.Label != editedElement.Label)
                            {
                                _historyDataSource.UpdateEntryField(existingElement, "Label", editedElement.Label);
                                if (!existingElement.IsBookmarked)
                                {
                                    _historyDataSource.UpdateEntryField(existingElement, "IsBookmarked", true);
                                    if (BookmarksScrollRect != null)
                                    {
                                        LayoutRebuilder.ForceRebuildLayoutImmediate(BookmarksScrollRect.GetComponent<RectTransform>());
                                        StartCoroutine(ScrollBookmarksToTheBottomNextFrame());
                                    }
                                }
                                // When the match is another entry (different ID) or the edit is
                                // invalid, the edited row's IsBookmarked is flipped at its list
                                // index.
                                if (!IsElementValid(editedElement) || existingElement.ID != editedElement.ID)
                                {
                                    itemIndex = int.Parse(bookmarkedElement.gameObject.name);
                                    _historyDataSource.UpdateEntryField(editedElement, "IsBookmarked", !editedElement.IsBookmarked, itemIndex);
                                }
                            }
                            else if (!IsElementValid(editedElement))
                            {
                                itemIndex = int.Parse(bookmarkedElement.gameObject.name);
                                _historyDataSource.UpdateEntryField(editedElement, "IsBookmarked", false, itemIndex);
                            }

                            // Whatever the branch above, the entry stored under the row's own ID
                            // loses its bookmark if it still has one.
                            var originalElement = _historyDataSource.GetValue(bookmarkedElement.GetID().ToString()) as HistoryElement;
                            if (originalElement.IsBookmarked)
                            {
                                _historyDataSource.UpdateEntryField(originalElement, "IsBookmarked", false);
                            }
                        }
                        else if (!string.IsNullOrEmpty(editedElement.Label))
                        {
                            if (IsElementValid(editedElement))
                            {
                                UpdateBookmarkedServer(editedElement, itemIndex);
                            }
                            else
                            {
                                itemIndex = int.Parse(bookmarkedElement.gameObject.name);
                                _historyDataSource.UpdateEntryField(editedElement, "IsBookmarked", false, itemIndex);
                            }
                        }
                        else
                        {
                            // No match and an empty label: the bookmark status is toggled.
                            ChangeBookmarkStatusOfServer(editedElement, itemIndex);
                        }
                    }
                    else if (sender.TryGetComponent(out DataConsumerHistoryBookmarked historyBookmarked)
                             && historyBookmarked.StopEditMode(out HistoryElement changedElement, false))
                    {
                        // StopEditMode can hand back a different object than the command data;
                        // such an element is added first so the toggle below can find it by
                        // address and port.
                        if (!ReferenceEquals(element, changedElement))
                        {
                            AddServer(changedElement);
                        }
                        ChangeBookmarkStatusOfServer(changedElement, itemIndex);
                    }
                    break;
                }
                case ActionType.RevertChanges:
                {
                    if (sender.TryGetComponent(out DataConsumerBookmarkedElement bookmarkedElement))
                    {
                        var revertedElement = bookmarkedElement.StopEditMode(true);
                        // A reverted bookmark whose address fails
                        // ConnectionManager.TryValidatingIPAddress or whose label is empty has its
                        // bookmark status toggled.
                        if (!ConnectionManager.TryValidatingIPAddress(revertedElement.Address, out string validatedAddress)
                            || string.IsNullOrEmpty(revertedElement.Label))
                        {
                            ChangeBookmarkStatusOfServer(revertedElement, itemIndex);
                        }
                    }
                    else if (sender.TryGetComponent(out DataConsumerHistoryBookmarked historyBookmarked))
                    {
                        historyBookmarked.StopEditMode(out HistoryElement discardedElement, true);
                    }
                    break;
                }
                default:
                    break;
            }
        }
        else
        {
            Debug.Log("[DataControllerHistory]: Could not parse " + command);
        }
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, and Port is unsigned so port &gt;= 0 always holds,
    /// the element is valid when it has an address, is not bookmarked or has a label; e.g. only a
    /// bookmarked element with empty address and empty label is invalid.
    /// </summary>
    private bool IsElementValid(HistoryElement element)
    {
        return !string.IsNullOrEmpty(element.Address) && element.Port >= 0 //Proper Address
               || !element.IsBookmarked || !string.IsNullOrEmpty(element.Label); // Address can be set later
    }

    /// <summary>
    /// Toggles the bookmark status of every entry the data source reports as empty, without a list
    /// index.
    /// </summary>
    internal void ClearEmptyGameObjects()
    {
        foreach (HistoryElement item in _historyDataSource.GetEmptyEntries())
        {
            ChangeBookmarkStatusOfServer(item);
        }
    }


    /// <summary>
    /// Waits for end of frame so the rebuilt layout is in place, then sets the normalized position
    /// to 0, which is the bottom of a vertical ScrollRect.
    /// </summary>
    IEnumerator ScrollBookmarksToTheBottomNextFrame()
    {
        yield return new WaitForEndOfFrame();
        BookmarksScrollRect.verticalNormalizedPosition = 0f;
    }

    #region Connector

    /// <summary>
    /// Does nothing while the provider singleton is uninitialized, leaving the dictionary as it
    /// was.
    /// </summary>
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
                    // Existing keys are kept, and a null or empty filter accepts every type the
                    // provider lists.
                    dataSourcesInOut[dataSourceType] = dataSourceProvider.GetDataSource(dataSourceType);
                }
            }
        }
    }

    #endregion

    #region Actions 

    /// <summary>
    /// A null server adds a blank bookmark labelled "New Bookmark" with empty address and port 0;
    /// an unknown address and port is added as given; a known pair is refreshed as traced below.
    /// </summary>
    private void AddServer(HistoryElement server)
    {
        if (server != null)
        {
            if (_historyDataSource.DoesServerExist(server.Address, server.Port, out var element))
            {
                if (element.LastConnection != server.LastConnection)
                {
                    // When the connection times differ, the stored entry gets the current time,
                    // not the incoming value, and is tracked in history again.
                    _historyDataSource.UpdateEntryField(element, "LastConnection", DateTime.Now.ToTimestamp());
                    if (!element.IsTrackedInHistory)
                    {
                        _historyDataSource.UpdateEntryField(element, "IsTrackedInHistory", true);
                    }
                }
                if (!string.IsNullOrEmpty(server.Label)
                    && string.IsNullOrEmpty(element.Label))
                {
                    // The toggle sets the stored IsBookmarked to the inverse of the incoming
                    // element's flag, e.g. an incoming bookmark unbookmarks the entry and clears
                    // its label; the label below is written only if the stored flag reads true
                    // afterwards.
                    ChangeBookmarkStatusOfServer(server);
                    var isBookmarked = (bool)_historyDataSource.GetValue($"{element.ID}.IsBookmarked");
                    if (isBookmarked)
                    {
                        _historyDataSource.UpdateEntryField(element, "Label", server.Label);
                    }
                }
            }
            else
            {
                _historyDataSource.AddEntry(server);
            }
        }
        else
        {
            server = new HistoryElement("", 0, 0, label: "New Bookmark");
            _historyDataSource.AddEntry(server);
        }
    }

    /// <summary>
    /// Sets the entry with the same address and port to the inverse of server.IsBookmarked, not of
    /// its own stored flag, then copies server.Label if the entry reads as bookmarked or clears the
    /// label otherwise; nothing happens when no entry matches.
    /// </summary>
    private void ChangeBookmarkStatusOfServer(HistoryElement server, int itemIndex = -1)
    {
        HistoryElement element;
        if (_historyDataSource.DoesServerExist(server.Address, server.Port, out element))
        {
            _historyDataSource.UpdateEntryField(element, "IsBookmarked", !server.IsBookmarked, itemIndex);
            if (element.IsBookmarked)
            {
                _historyDataSource.UpdateEntryField(element, "Label", server.Label);
            }
            else
            {
                _historyDataSource.UpdateEntryField(element, "Label", string.Empty);
            }
        }
    }

    /// <summary>
    /// With a match on address and port, a different ID adds the server as its own untracked entry
    /// and toggles the match's bookmark; a bookmarked match then gets address, label and port
    /// copied wherever they differ. Without a match, any bookmark already holding this label gives
    /// it up before AddServer stores the server.
    /// </summary>
    private void UpdateBookmarkedServer(HistoryElement server, int itemIndex = -1)
    {
        HistoryElement existingElement;
        if (_historyDataSource.DoesServerExist(server.Address, server.Port, out existingElement))
        {
            if (existingElement.ID != server.ID)
            {
                _historyDataSource.AddEntry(server);
                _historyDataSource.UpdateEntryField(server, "IsTrackedInHistory", false);
                ChangeBookmarkStatusOfServer(existingElement);
            }
            if (existingElement.IsBookmarked)
            {
                if (existingElement.Address != server.Address)
                {
                    _historyDataSource.UpdateEntryField(existingElement, "Address", server.Address);
                }
                if (existingElement.Label != server.Label)
                {
                    _historyDataSource.UpdateEntryField(existingElement, "Label", server.Label);
                }
                if (existingElement.Port != server.Port)
                {
                    _historyDataSource.UpdateEntryField(existingElement, "Port", server.Port);
                }
            }
        } 
        else
        {
            HistoryElement existingBookmark;
            if(_historyDataSource.DoesLabelAlreadyExist(server.Label, out existingBookmark))
            {
                _historyDataSource.UpdateEntryField(existingBookmark, "Label", string.Empty);
                // The list index applies to the label holder's IsBookmarked update only; the label
                // update above is made without one.
                _historyDataSource.UpdateEntryField(existingBookmark, "IsBookmarked", false, itemIndex);
            }
            AddServer(server);
        }
    }

    /// <summary>
    /// A known address and port is tracked again if the stored flag reads false and gets the
    /// current time as LastConnection; an unknown pair is added as given.
    /// </summary>
    public void TryingToConnectToServer(HistoryElement newElement)
    {
        if (_historyDataSource.DoesServerExist(newElement.Address, newElement.Port, out HistoryElement historyElement))
        {
            var trackedInHistory = (bool)_historyDataSource.GetValue($"{historyElement.ID}.IsTrackedInHistory");

            if (!trackedInHistory)
            {
                // The toggle works from historyElement's own IsTrackedInHistory field, not from
                // the value just read from the data source.
                ChangeTrackedStatusOfServer(historyElement);
            }
            _historyDataSource.UpdateEntryField(historyElement, "LastConnection", ulong.Parse(DateTime.Now.ToTimestamp()));
        }
        else
        {
            _historyDataSource.AddEntry(newElement);
        }
    }

    private void ChangeTrackedStatusOfServer(HistoryElement newElement, int itemIndex = -1)
    {
        // Flips relative to the passed element's field, passing itemIndex to the data source.
        _historyDataSource.UpdateEntryField(newElement, "IsTrackedInHistory", !newElement.IsTrackedInHistory, itemIndex);
    }

    /// <summary>
    /// Sets IsTrackedInHistory to an explicit value instead of flipping it.
    /// </summary>
    private void ChangeTrackedStatusOfServer(HistoryElement newElement, bool changeTo, int itemIndex = -1)
    {
        _historyDataSource.UpdateEntryField(newElement, "IsTrackedInHistory", changeTo, itemIndex);
    }

    #endregion
}
