/*
 * Keeps a set of instantiated pages keyed by integer index, each optionally paired with a tab
 * button, and shows one page at a time. AddPage instantiates a page prefab under the pages
 * container, registers it and its tab, and then shows page 0. RemovePage destroys a page and
 * unregisters it. ActivatePage hides the stream page, shows the menu content and sets each page
 * and tab toggle to match the chosen key. ActivateStreamPage does the reverse by hiding the menu
 * content and showing the stream page.
 */
using System.Collections.Generic;
using UnityEngine;
using MixedReality.Toolkit.UX;

public class ActivePageHandler : MonoBehaviour
{
    [SerializeField]
    protected Transform _pagesContainer;
    [SerializeField]
    protected Transform _tabsContainer;
    [SerializeField]
    protected Dictionary<int, GameObject> _pages = new Dictionary<int, GameObject>();
    /// <summary>
    /// Uses the same keys as _pages; a page has an entry here only if its tab pair had a non-empty
    /// string key.
    /// </summary>
    protected Dictionary<int, GameObject> _tabs = new Dictionary<int, GameObject>();

    [SerializeField]
    private DataControllerHistory _dataControllerBookmarks;

    [SerializeField]
    private GameObject _streamPage;
    [SerializeField]
    private GameObject _menuContent;

    public void AddPage(KeyValuePair<int, GameObject> indexPagePair, KeyValuePair<string, GameObject> correspondingTabs)
    {
        // A second add with an index already present is ignored: nothing is instantiated and no
        // tab is registered.
        if(!_pages.ContainsKey(indexPagePair.Key))
        {
            GameObject pageGO = GameObject.Instantiate(indexPagePair.Value, _pagesContainer);
            InitializePrefabInstance(indexPagePair.Key, pageGO);
            _pages.Add(indexPagePair.Key, pageGO);
            if (!string.IsNullOrEmpty(correspondingTabs.Key))
            {
                // The tab object itself is stored as given; unlike the page, it is not
                // instantiated.
                _tabs.Add(indexPagePair.Key, correspondingTabs.Value);
            }
            // Every successful add shows page 0, so a newly added page with another index stays
            // hidden; if no page 0 exists, all pages end up hidden.
            ActivatePage(0);
        }
    }

    public void RemovePage(KeyValuePair<int, GameObject> indexPagePair)
    {
        if(_pages.ContainsKey(indexPagePair.Key))
        {
            GameObject pageToRemove = _pages[indexPagePair.Key];
            _pages.Remove(indexPagePair.Key);
            Destroy(pageToRemove);
            if(_tabs.ContainsKey(indexPagePair.Key))
            {
                // Only the dictionary entry is dropped; the tab object itself is not destroyed.
                _tabs.Remove(indexPagePair.Key);
            }
        }
    }

    public void ActivatePage(int key)
    {
        // Showing any page always hides the stream view first.
        _streamPage.SetActive(false);

        if(!_menuContent.activeSelf)
        {
            _menuContent.SetActive(true);
        }
        foreach(KeyValuePair<int, GameObject> pagePair in _pages)
        {
            // This check runs before the page's active state changes, so the bookmark cleanup
            // happens when a currently visible page holding a bookmarks collection is left or
            // re-selected.
            if (pagePair.Value.transform.GetComponentInChildren<DataConsumerBookmarksCollection>() != null && pagePair.Value.activeSelf)
            {
                _dataControllerBookmarks.ClearEmptyGameObjects();
            }
            // Only the page whose key matches stays active; for keys 0, 1 and 2, ActivatePage(2)
            // leaves just page 2 visible.
            pagePair.Value.SetActive(pagePair.Key == key);

            if(_tabs.ContainsKey(pagePair.Key))
            {
                GameObject correspondingTab;
                if(_tabs.TryGetValue(pagePair.Key, out correspondingTab))
                {
                    PressableButton tabButton;
                    if(correspondingTab.TryGetComponent(out tabButton))
                    {
                        // Keeps the tab's toggled look in step with its page, so exactly the
                        // matching tab shows as selected.
                        tabButton.ForceSetToggled(pagePair.Key == key);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shared
    /// </summary>

    protected void InitializePrefabInstance(int itemIndex, GameObject go)
    {
        go.transform.localPosition = Vector3.zero; // -> local pos centered
        go.transform.localRotation = Quaternion.identity;
        // Names the instance after its index.
        go.name = itemIndex.ToString();
    }

    protected Transform GetPrefabCollectionParent()
    {
        // Falls back to this object's own transform when no container is assigned.
        return _pagesContainer == null ? this.transform : _pagesContainer;
    }

    internal void ActivateStreamPage()
    {
        if (_menuContent.activeSelf)
        {
            _menuContent.SetActive(false);
        }
        // The pages keep their own active states; only their parent menu content is hidden, so
        // ActivatePage can show them again.
        _streamPage.SetActive(true);
    }
}
