/*
 * Keeps settings and server history in one file under the persistent data path. It loads the file
 * in Awake and exposes the two parts as strings, and it writes them back, settings first, when the
 * application loses focus or quits. A static instance is set in Awake and cleared on destroy, and
 * both static accessors report nothing once shutdown starts. The early execution order makes its
 * Awake run before the Awake of scripts at default order, so the loaded strings are ready for
 * them.
 */
using UnityEngine;
using System.IO;


[DefaultExecutionOrder(-100)]
public class IOUtilities : MonoBehaviour
{
    [SerializeField]
    private string _fileName = "data.stream";

    private string _filePath;
    /// <summary>
    /// Neither serialized part may contain this sequence, or loading would split that part apart.
    /// </summary>
    private readonly string _dataSeparator = "\n\n\n";

    [SerializeField]
    private DataSourceHistory _historySource;
    [SerializeField]
    private DataSourceSettings _settingsSource;

    protected static IOUtilities _instance;
    private static bool _shuttingDown = false;

    private string _loadedHistory;
    public string LoadedHistory => _loadedHistory;

    private string _loadedSettings;
    public string LoadedSettings => _loadedSettings;

    private void Awake()
    {
        InitializeSingleton();
    }
    private void InitializeSingleton()
    {
        _filePath = $"{Application.persistentDataPath}/{_fileName}";
        // Loads before publishing the instance, so anything reading Instance sees loaded data;
        // with no file both strings stay null.
        LoadDataFromFile();

        _instance = this;
        _shuttingDown = false;
    }


    private void LoadDataFromFile()
    {
        if (!File.Exists(_filePath))
            return;

        // Index 0 is settings and index 1 is history, the same order SaveDataToFile writes them.
        string[] fileData = File.ReadAllText(_filePath).Split(_dataSeparator);
        _loadedSettings = fileData[0];
        _loadedHistory = fileData[1];
    }

    internal void SaveDataToFile()
    {
        string dataSettings = _settingsSource.GetSettingsSerialized();
        string dataHistory = _historySource.GetServersSerialized();
        string data = dataSettings + _dataSeparator + dataHistory;
        CreateFileIfNeeded();
        WriteDataToFile(data);

    }

    public static bool IsInitialized
    {
        get
        {
            // After quit or the live instance's destroy, reports no instance so teardown code
            // doesn't save through a dying object.
            if (_shuttingDown)
            {
                return false;
            }
            return _instance != null;
        }
    }

    public static IOUtilities Instance
    {
        get
        {
            if (_shuttingDown)
            {
                return null;
            }
            return _instance;
        }
    }



    protected void OnDestroy()
    {
        // Another instance that woke later stays the live one.
        if (_instance != this)
            return;
        _shuttingDown = true;
        _instance = null;
    }

    private void OnApplicationFocus(bool focus)
    {
        if (focus)
            return;
        
        // Saves on each focus loss; regaining focus does nothing.
        SaveDataToFile();
    }


    private void OnApplicationQuit()
    {
        // Set before saving, so IsInitialized and Instance report no instance during and after the
        // quit save.
        _shuttingDown = true;
        SaveDataToFile();

    }
    private void CreateFileIfNeeded()
    {

        if (File.Exists(_filePath))
            return;
        File.Create(_filePath).Close();

    }

    private void WriteDataToFile(string data)
    {
        File.WriteAllText(_filePath, data);
    }
}
