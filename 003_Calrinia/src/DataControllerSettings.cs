/*
 * Writes each command as a settings key, with its data as the value, into the settings data source
 * under a lock, so calls made at the same time are applied one after another. The
 * "EnablePassthrough" key also calls SetPassthroughMode, which only logs. Any exception, such as a
 * value that is not a bool for that key, is logged rather than passed on.
 */
using MixedReality.Toolkit.Data;
using System.Collections.Generic;
using UnityEngine;

public class DataControllerSettings : DataControllerGOBase
{
    [SerializeField]
    private DataSourceSettings _settingsDataSource;
    [SerializeField]
    private StreamCameraSettingsManager _cameraSettingsManager;
    private object _processingLock = new object();

    // Start is called before the first frame update
    void Start()
    {

    }

    public override void ProcessCommand(string command, object data, Dictionary<string, object> optionalParameters = null)
    {
        lock (_processingLock)
        {
            try
            {
                _settingsDataSource.SetValue(command, data, true);

                if(command == "EnablePassthrough")
                {
                    SetPassthroughMode((bool)data);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("[DataControllerSettings]: " + e.Message);
            }

        }

    }

    /// <summary>
    /// Logs, then yields until the end of the frame; it has to be started as a coroutine for the
    /// wait to happen.
    /// </summary>
    public System.Collections.IEnumerator ResetPassthrough(bool enabled)
    {
        Debug.Log($"[DataControllerSettings]: Resetting passthrough to {enabled}");
        yield return new WaitForEndOfFrame();
    }

    public void SetPassthroughMode(bool enabled)
    {
        Debug.Log($"[DataControllerSettings]: SetPassthroughMode {enabled}");
    }
}
