using MixedReality.Toolkit.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Holds the known servers, newest connection first, as the collection "&lt;dataSourceType&gt;"
/// ("history[2].Label") and by ID ("&lt;ID&gt;", "&lt;ID&gt;.Label").
/// </summary>
public class DataSourceHistory : DataSourceGOBase
{
    /// <summary>
    /// JsonUtility cannot write a bare list, so the saved text wraps it.
    /// </summary>
    [Serializable]
    private class SavedHistory
    {
        public List<HistoryElement> Servers = new List<HistoryElement>();
    }

    private List<HistoryElement> _servers = new List<HistoryElement>();

    /// <summary>
    /// The values last sent to listeners, so only changed key paths are notified.
    /// </summary>
    private Dictionary<string, object> _published = new Dictionary<string, object>();

    protected override void Awake()
    {
        // The type must be known before the base registers the source under it.
        if (string.IsNullOrEmpty(dataSourceType))
        {
            dataSourceType = "history";
        }
        base.Awake();
    }

    protected override void InitializeDataSource()
    {
        string loadedHistory = IOUtilities.Instance != null ? IOUtilities.Instance.LoadedHistory : null;
        if (!string.IsNullOrWhiteSpace(loadedHistory))
        {
            try
            {
                var saved = (SavedHistory)JsonUtility.FromJson(loadedHistory, typeof(SavedHistory));
                _servers = saved?.Servers?.Where(s => s != null).ToList() ?? new List<HistoryElement>();
            }
            catch (Exception ex)
            {
                Debug.LogError($"[{nameof(DataSourceHistory)}]: Could not read the saved history: {ex.Message}");
            }
        }
        Publish(DataChangeType.CollectionReset, false);
    }

    #region Queries

    public override object GetValue(string resolvedKeyPath)
    {
        if (TryResolve(resolvedKeyPath, out object value))
        {
            return value;
        }
        return base.GetValue(resolvedKeyPath);
    }

    /// <summary>
    /// Reads "history", "history[i]", "history[i].Field", "&lt;ID&gt;" and "&lt;ID&gt;.Field".
    /// </summary>
    private bool TryResolve(string keyPath, out object value)
    {
        value = null;
        if (string.IsNullOrEmpty(keyPath))
            return false;

        int dot = keyPath.IndexOf('.');
        string head = dot < 0 ? keyPath : keyPath.Substring(0, dot);
        string field = dot < 0 ? null : keyPath.Substring(dot + 1);
        HistoryElement element = null;

        if (head == dataSourceType)
        {
            if (field != null)
                return false;
            value = _servers;
            return true;
        }
        if (head.StartsWith(dataSourceType + "[") && head.EndsWith("]"))
        {
            if (!int.TryParse(head.Substring(dataSourceType.Length + 1, head.Length - dataSourceType.Length - 2), out int index)
                || index < 0 || index >= _servers.Count)
                return false;
            element = _servers[index];
        }
        else if (ulong.TryParse(head, out ulong id))
        {
            element = _servers.FirstOrDefault(s => s.ID == id);
        }

        if (element == null)
            return false;
        if (field == null)
        {
            value = element;
            return true;
        }
        FieldInfo info = GetField(field);
        if (info == null)
            return false;
        value = info.GetValue(element);
        return true;
    }

    public bool DoesServerExist(string address, uint port, out HistoryElement element)
    {
        element = Shown.FirstOrDefault(s => s.Address == address && s.Port == port);
        return element != null;
    }

    /// <summary>
    /// True when another stored entry (not the one with the same ID) has the element's address and
    /// port, e.g. a bookmark edited to the address of a known server.
    /// </summary>
    public bool DoesServerExist(HistoryElement server, out HistoryElement element)
    {
        element = Shown.FirstOrDefault(s => s.ID != server.ID && s.Address == server.Address && s.Port == server.Port);
        return element != null;
    }

    public bool DoesLabelAlreadyExist(string label, out HistoryElement element)
    {
        element = _servers.FirstOrDefault(s => s.IsBookmarked && s.Label == label);
        return element != null;
    }

    /// <summary>
    /// Bookmarks that still lack an address or a label.
    /// </summary>
    public List<HistoryElement> GetEmptyEntries()
    {
        return _servers.Where(s => s.IsBookmarked && (string.IsNullOrEmpty(s.Address) || string.IsNullOrEmpty(s.Label))).ToList();
    }

    internal string GetServersSerialized()
    {
        return JsonUtility.ToJson(new SavedHistory { Servers = Shown.ToList() });
    }

    /// <summary>
    /// The entries shown in the history or the bookmarks. Another one (a deleted server that is no
    /// bookmark, an abandoned new bookmark) is not known any more: it is not saved and goes when the
    /// next entry is added.
    /// </summary>
    private IEnumerable<HistoryElement> Shown => _servers.Where(s => s.IsTrackedInHistory || s.IsBookmarked);

    #endregion

    #region Changes

    /// <summary>
    /// Stores the element. A stored entry with the same ID that has no address yet (or the same
    /// one) is filled in place instead; another server with that ID makes the new one get a free ID.
    /// </summary>
    public void AddEntry(HistoryElement element)
    {
        if (element == null)
            return;

        _servers.RemoveAll(s => s.ID != element.ID && !s.IsTrackedInHistory && !s.IsBookmarked);
        var stored = _servers.FirstOrDefault(s => s.ID == element.ID);
        if (stored == null || stored != element && !string.IsNullOrEmpty(stored.Address)
            && (stored.Address != element.Address || stored.Port != element.Port))
        {
            while (_servers.Any(s => s.ID == element.ID))
            {
                element.ID++;
            }
            _servers.Add(element);
        }
        else if (stored != element)
        {
            foreach (FieldInfo info in typeof(HistoryElement).GetFields())
            {
                info.SetValue(stored, info.GetValue(element));
            }
        }
        Publish(DataChangeType.CollectionItemAdded, true);
    }

    /// <summary>
    /// Changes a field of the stored entry found by ID, then by address and port, then at
    /// itemIndex among the bookmarks (or the tracked entries for "IsTrackedInHistory").
    /// </summary>
    public void UpdateEntryField(HistoryElement element, string field, object value, int itemIndex = -1)
    {
        FieldInfo info = GetField(field);
        if (info == null || element == null)
        {
            Debug.LogError($"[{nameof(DataSourceHistory)}]: Cannot set {field} of {element}");
            return;
        }

        var stored = _servers.FirstOrDefault(s => s.ID == element.ID) ?? _servers.FirstOrDefault(s => s.Equals(element));
        if (stored == null && itemIndex >= 0)
        {
            var rows = info.Name == nameof(HistoryElement.IsTrackedInHistory)
                ? _servers.Where(s => s.IsTrackedInHistory).ToList()
                : _servers.Where(s => s.IsBookmarked).ToList();
            stored = itemIndex < rows.Count ? rows[itemIndex] : null;
        }
        if (stored == null)
        {
            Debug.LogWarning($"[{nameof(DataSourceHistory)}]: No stored entry for {element}");
            return;
        }

        object converted = value == null || info.FieldType.IsInstanceOfType(value)
            ? value
            : Convert.ChangeType(value, info.FieldType, CultureInfo.InvariantCulture);
        info.SetValue(stored, converted);

        if (info.Name == nameof(HistoryElement.LastConnection))
        {
            string[] formatted = DateTimeExtensions.FromTimestamp(stored.LastConnection.ToString());
            stored.FormattedConnectionClock = stored.LastConnection > 0 ? formatted[0] : "--:--:--";
            stored.FormattedConnectionCalendar = stored.LastConnection > 0 ? formatted[1] : "--/--/--";
        }
        Publish(DataChangeType.CollectionReset, true);
    }

    #endregion

    private static FieldInfo GetField(string name)
    {
        return typeof(HistoryElement).GetField(name, BindingFlags.Public | BindingFlags.Instance);
    }

    /// <summary>
    /// Sorts newest first (ties keep their order), notifies every key path whose value changed and
    /// the collection itself so both lists redraw, then saves.
    /// </summary>
    private void Publish(DataChangeType collectionChange, bool save)
    {
        _servers = _servers.OrderByDescending(s => s.LastConnection).ToList();

        var current = new Dictionary<string, object>();
        FieldInfo[] fields = typeof(HistoryElement).GetFields();
        for (int i = 0; i < _servers.Count; i++)
        {
            var element = _servers[i];
            current[$"{dataSourceType}[{i}]"] = element;
            current[element.ID.ToString()] = element;
            foreach (FieldInfo info in fields)
            {
                object value = info.GetValue(element);
                current[$"{dataSourceType}[{i}].{info.Name}"] = value;
                current[$"{element.ID}.{info.Name}"] = value;
            }
        }

        DataChangeSetBegin();
        foreach (var pair in current)
        {
            if (!_published.TryGetValue(pair.Key, out object old) || !Equals(old, pair.Value))
            {
                NotifyDataChanged(pair.Key, pair.Value, dataChangeType: DataChangeType.DatumModified);
            }
        }
        NotifyDataChanged(dataSourceType, _servers, dataChangeType: collectionChange);
        DataChangeSetEnd();
        _published = current;

        if (save && IOUtilities.IsInitialized)
        {
            IOUtilities.Instance.SaveDataToFile();
        }
    }
}
