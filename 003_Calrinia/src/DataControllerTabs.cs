/*
 * Routes tab commands to the page handler: "Activate" activates the page whose number is the
 * data's key, and names of DataChangeType values add or remove pages. Both the data and the first
 * optional parameter arrive as boxed key-value pairs. CastFrom turns them, by reflection, into
 * typed pairs of number and GameObject and of name and GameObject.
 */
using MixedReality.Toolkit.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;

public class DataControllerTabs : DataControllerGOBase
{
    [SerializeField]
    private ActivePageHandler _pageHandler;


    public override void ProcessCommand(string command, object data, Dictionary<string, object> optionalParameters = null)
    {
        // Data must be a generic pair with an int Key and a GameObject Value; anything else, null
        // included, throws here before the command is looked at.
        var newData = CastFrom<int, GameObject>(data);
        KeyValuePair<string, GameObject> param;
        if (optionalParameters != null)
        {
            param = CastFrom<string, GameObject>(optionalParameters.First());
        } 
        else
        {
            // Without optional parameters a page is added with an empty name and no GameObject.
            param = KeyValuePair.Create(string.Empty, default(GameObject));
        }
        
        if (command.Equals("Activate"))
        {
            _pageHandler.ActivatePage(newData.Key);
        }
        else if (Enum.TryParse(typeof(DataChangeType), command, out object change))
        {
            switch ((DataChangeType)change)
            {
                case DataChangeType.AddEntry:
                case DataChangeType.InitialData:
                    _pageHandler.AddPage(newData, param);
                    break;
                case DataChangeType.RemoveEntry:
                case DataChangeType.RemoveItem:
                // Unknown is handled as a removal too.
                case DataChangeType.Unknown:
                    _pageHandler.RemovePage(newData);
                    break;
                default:
                    break;
            }
        }
        else
        {
            Debug.LogWarning("[DataControllerTabs]: Unknown command: " + command + " !");
        }
        return;
    }

    /// <summary>
    /// Reads the Key and Value properties by reflection, e.g. a boxed KeyValuePair&lt;int,
    /// GameObject&gt; of 2 and a tab object gives back the same 2 and tab object. A non-generic
    /// type raises ArgumentException, and a generic type without Key or Value properties, or with
    /// values of other types, throws at GetValue or at the casts.
    /// </summary>
    public KeyValuePair<TKey,TValue> CastFrom<TKey, TValue>(object obj)
    {
        Type type = obj.GetType();

        if (type.IsGenericType)
        {
            PropertyInfo keyinfo = type.GetProperty("Key");
            PropertyInfo valueinfo = type.GetProperty("Value");
            object key = keyinfo.GetValue(obj, null);
            object value = valueinfo.GetValue(obj, null);
            return new KeyValuePair<TKey, TValue>((TKey)key, (TValue)value);
        }
        throw new ArgumentException(" ### -> public static KeyValuePair<object , object > CastFrom(Object obj) : Error : obj argument must be KeyValuePair<,>");
    }

}
