/*
 * Turns a typed server address into a stream connection and handles the return to the menu when a
 * stream ends. Connect validates the text through ParseIp. ParseIp splits off an optional port,
 * accepts a dotted IPv4 address or resolves a host name to one, and records the server in history
 * and as the last connected address. SetClientData then builds client parameters from the settings
 * object, and the connection starts. When the stream client raises SwitchedToUnity, the first page
 * comes back, a failure or disconnect dialog is shown and the cursor is freed.
 */
using Calrinia.Stream;
using Calrinia.Stream.Client;
using Calrinia.Stream.Client.Samples.Signaling;
using Calrinia.Stream.Client.Simulation;
using Calrinia.Stream.Utils;
using MixedReality.Toolkit;
using MixedReality.Toolkit.Data;
using MixedReality.Toolkit.UX;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit;

public class ConnectionManager : MonoBehaviour
{
    [SerializeField]
    private string _settingsDataPath = "settings";

    [SerializeField]
    private string _defaultPortDataPath = "DefaultPort";

    [SerializeField]
    private string _timeoutDataPath = "ConnectionTimeout";

    [SerializeField]
    private string _bandwidthDataPath = "ServerBandwidth";

    [SerializeField]
    private string _lastIPDataPath = "LastConnectedIP";

    [SerializeField]
    private DataControllerHistory _historyDataController;

    [SerializeField]
    private DataSourceHistory _historyDataSource;

    [SerializeField]
    private DataSourceSettings _settingsDataSource;

    [SerializeField]
    private DataControllerSettings _settingsDataController;

    [SerializeField]
    private PanelViewModeManager _viewModeManager;

    [SerializeField]
    private ActivePageHandler _activePageHandler;
    [SerializeField]
    private StreamClientManager _streamClientManager;

    private SampleSignaling _signaling;

    private string _invalidIpHeader = "Invalid IP Address";
    private string _invalidIpMessage = "Please enter a valid IP address to connect!";

    /// <summary>
    /// Run by the OK button of every dialog from ShowWarningDialog, not only disconnect dialogs;
    /// Initialize subscribes ResetPanelAfterDisconnection to it.
    /// </summary>
    private Action _disconnectedDialogDismissed;

    [SerializeField]
    private CanvasProxyInteractor _canvasProxyInteractor;

    [SerializeField]
    private StreamInputSimulator _inputSimulator;

    /// <summary>
    /// Regex pattern of a valid IPv4 address
    /// </summary>
    private const string IpAddressPattern = @"^(?<ip>(\d{1,3}\.){3}\d{1,3})(:\d{1,5})?$";
    /// <summary>
    /// Regex pattern of a valid DNS name
    /// </summary>
    private const string DnsNamePattern = @"^(?<dns>[a-zA-Z0-9.-]+)(:\d{1,5})?$";

    void Awake()
    {
        Initialize();
    }

    private void Initialize()
    {
        // The handler treats this event as the end of a stream, either failed or disconnected.
        _streamClientManager.SwitchedToUnity += _streamClientManager_SwitchedToUnity;

        _disconnectedDialogDismissed += ResetPanelAfterDisconnection;

        // The cursor starts free and visible; Connect locks it while streaming and the
        // SwitchedToUnity handler frees it again.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    private void _streamClientManager_SwitchedToUnity()
    {
        // Index 0 is the page brought back after a stream ends; Connect switches away from it with
        // ActivateStreamPage.
        _activePageHandler.ActivatePage(0);

        SettingsHolder settings = (SettingsHolder)_settingsDataSource.GetValue(_settingsDataPath);

        if (_streamClientManager.Client.HasConnectionFailed)
        {
            ShowWarningDialog("Connection Failed", "Connection has failed!");
        }
        else
        {
            ShowWarningDialog("Disconnected", "You have been disconnected!");
        }

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // Each interactable the canvas proxy still lists as hovered gets a hover-exit event, so
        // none stays hovered from before the stream; with no proxy assigned, the empty list makes
        // the loop do nothing.
        foreach (IXRHoverInteractable interactable in _canvasProxyInteractor?.interactablesHovered ?? new List<IXRHoverInteractable>())
        {
            interactable.OnHoverExited(new HoverExitEventArgs());
        }
    }

    public void ResetPanelAfterDisconnection()
    {
    }

    /// <summary>
    /// Invalid text only shows a warning, and nothing is started. ParseIp writes history and the
    /// last-IP setting before the connection is attempted, so an address is recorded even if the
    /// connection then fails.
    /// </summary>
    internal void Connect(string ipText)
    {
        if (ParseIp(ipText, out var ipData))
        {
            SetClientData();

            // The unboxing cast needs the stored value to be exactly a boxed uint; any other
            // numeric type throws InvalidCastException.
            uint timeout = (uint)_settingsDataSource.GetValue(_settingsDataPath + ".ConnectionTimeout");

            // Item1 is the address to dial, which is the resolved IPv4 when a host name was typed;
            // Item2 is the port.
            _streamClientManager.StartConnection(ipData.Item1, ipData.Item2, timeout);

            _activePageHandler.ActivateStreamPage();

            // Locked for the stream; the SwitchedToUnity handler unlocks it.
            Cursor.lockState = CursorLockMode.Locked;
        }
        else
        {
            ShowWarningDialog(_invalidIpHeader, _invalidIpMessage);
        }

    }

    private void SetClientData()
    {
        // The whole SettingsHolder comes back because the path equals the data source's prefix;
        // see DataSourceSettings.GetValue.
        SettingsHolder settings = (SettingsHolder)_settingsDataSource.GetValue(_settingsDataPath);

        // One STUN server is the only entry in the ICE server list.
        IceServerSettings iceServerSettings = new IceServerSettings();
        iceServerSettings.url = "stun:stun.l.google.com:19302";

        List<IceServerSettings> iceServersSettings = new List<IceServerSettings>();
        iceServersSettings.Add(iceServerSettings);

        // Bandwidth, codec, logging, device name, color space and controller type come from the
        // settings object; the controller enum is mapped by ConvertToIsarController.
        StreamClientParameters clientParams = new StreamClientParameters(settings.ServerBandwidthKbps, settings.CodecPreference,
            settings.EnableLogging, _signaling, settings.DeviceName, settings.ColorSpaceOfClient,
            false, ConvertToIsarController(settings.ControllerType), iceServersSettings, null);

        _streamClientManager.SetStreamSettings(clientParams);
    }

    private IsarControllerType ConvertToIsarController(SimulatedControllerType controllerType)
    {
        // Each listed simulated controller maps to its counterpart, and any other value falls back
        // to the Quest 3 controller.
        return controllerType switch
        {
            SimulatedControllerType.MagicLeap2              => IsarControllerType.IsarXRControllerType_Magic_Leap_2_Controller,
            SimulatedControllerType.QuestPro                => IsarControllerType.IsarXRControllerType_Meta_Quest_Pro_Controller,
            SimulatedControllerType.Quest2                  => IsarControllerType.IsarXRControllerType_Meta_Quest_2_Controller,
            SimulatedControllerType.Quest3                  => IsarControllerType.IsarXRControllerType_Meta_Quest_3_Controller,
            SimulatedControllerType.Lenovo_VRX              => IsarControllerType.IsarXRControllerType_Lenovo_VRX_Controller,
            SimulatedControllerType.Pico_4_Ultra            => IsarControllerType.IsarXRControllerType_Pico_4_Ultra_Controller,
            SimulatedControllerType.HTC_Vive_Focus_3        => IsarControllerType.IsarXRControllerType_HTC_Vive_Focus_3_Controller,
            SimulatedControllerType.HTC_Vive_Focus_Vision   => IsarControllerType.IsarXRControllerType_HTC_Vive_Focus_Vision_Controller,
            SimulatedControllerType.Meta_Quest_3S           => IsarControllerType.IsarXRControllerType_Meta_Quest_3S_Controller,
            _ => IsarControllerType.IsarXRControllerType_Meta_Quest_3_Controller
        };
    }

    public void ShowWarningDialog(string header, string message)
    {

        // The single OK button invokes _disconnectedDialogDismissed whatever the header, so the
        // invalid-address warning triggers the same callback as a disconnect.
        DialogHandler.Instance.Get()
            .SetHeader(header)
            .SetBody(message)
            .SetNeutral("OK", args =>
            {
                _disconnectedDialogDismissed.Invoke();
            }).Show();

    }

    #region Utility Methods

    private bool ParseIp(string ipText, out Tuple<string, uint> ipPortPair)
    {
        uint port = (uint)_settingsDataSource.GetValue(_settingsDataPath + "." + _defaultPortDataPath);
        ipPortPair = new Tuple<string, uint>("", 0);

        bool containsPortIdentifier = ipText.Contains(':');
        string tmpIpAddress = ipText;
        if (containsPortIdentifier)
        {
            // IPv6 literals contain several colons, so they always fail the two-part rule below.
            string[] splits = ipText.Split(':');
            // Text with more than one colon is rejected. The port part has to parse as a uint no
            // higher than the highest port.
            if (splits.Length != 2 || !uint.TryParse(splits[1], out port) || port > IPEndPoint.MaxPort)
                return false;

            tmpIpAddress = splits[0];
        }

        // ipFromDNS stays empty when the host part is already an IPv4 literal, and holds the
        // resolved address when a host name was looked up.
        if (!TryValidatingIPAddress(tmpIpAddress, out string ipFromDNS))
            return false;

        // A second parse of whichever string will actually be dialled.
        if (!System.Net.IPAddress.TryParse(string.IsNullOrEmpty(ipFromDNS) ? tmpIpAddress : ipFromDNS, out _))
            return false;

        // History is matched on the text as typed (host name or literal) plus port, not on the
        // resolved address, so a host name keeps one entry even if it later resolves differently.
        if (_historyDataSource.DoesServerExist(tmpIpAddress, port, out var historyElem))
        {
            // Stored as "address:port" from the history entry, the same form Connect accepts.
            _settingsDataSource.SetValue($"{_settingsDataPath}.{_lastIPDataPath}", $"{historyElem.Address}:{historyElem.Port}", true);

            _historyDataController.TryingToConnectToServer(historyElem);

            ipPortPair = new Tuple<string, uint>(string.IsNullOrEmpty(ipFromDNS) ? historyElem.Address : ipFromDNS, historyElem.Port);
        }
        else
        {
            // The timestamp is the current time from ToTimestamp, parsed to ulong.
            HistoryElement tmpElem = new HistoryElement(tmpIpAddress, port, ulong.Parse(DateTimeExtensions.ToTimestamp(System.DateTime.Now)), 0, "");
            // The command is passed as the enum member's name string.
            _historyDataController.ProcessCommand(ActionType.AddNewServer.ToString(), tmpElem);

            _settingsDataSource.SetValue($"{_settingsDataPath}.{_lastIPDataPath}", $"{tmpElem.Address}:{tmpElem.Port}", true);

            ipPortPair = new Tuple<string, uint>(string.IsNullOrEmpty(ipFromDNS) ? tmpElem.Address : ipFromDNS, tmpElem.Port);
        }

        return true;
    }

    /// <summary>
    /// Returns true if ip is a valid IPv4 address or a valid DNS pointing to an IPv4 address, false otherwise.
    /// if the <paramref name="ipString"/> was a DNS name the result IPAddress will be returned in <paramref name="ipFromDNS"/>
    /// </summary>
    /// <param name="ipString">The IP/DNS string to parse</param>
    /// <param name="ipFromDNS">The ip extracted from a DNS name or an empty string</param>
    /// <returns>True if <paramref name="ipString"/> is a valid IPv4 address or a valid DNS pointing to an IPv4 address, false otherwise. </returns>
    public static bool TryValidatingIPAddress(string ipString, out string ipFromDNS)
    {
        // Cleared first so that every false path and the IPv4 path leave it empty.
        ipFromDNS = string.Empty;

        if (string.IsNullOrEmpty(ipString))
            return false;

        //check if its a valid IPv4
        if (ValidateIPv4(ipString))
            return true;

        //check if its a valid DNS record
        if (ValidateDNS(ipString, out ipFromDNS))
            return true;

        return false;
    }

    /// <summary>
    /// Validates a DNS name, if valid and pointing to a valid IPv4 address, <paramref name="ipFromDNS"/> has been populated with this address.
    /// </summary>
    /// <param name="ipString">The address of the DNS name</param>
    /// <param name="ipFromDNS">The extracted IP</param>
    /// <returns>True if DNS name found and an IP was extracted</returns>
    private static bool ValidateDNS(string ipString, out string ipFromDNS)
    {
        ipFromDNS = string.Empty;

        try
        {
            // The pattern allows only letters, digits, dots and hyphens with an optional :port, so
            // text with spaces or other characters is rejected before any lookup.
            if (!Regex.IsMatch(ipString, DnsNamePattern))
            {
                return false;
            }

            // GetHostEntry is a synchronous lookup, so this call blocks the calling thread until
            // it resolves or fails; a failed lookup throws and lands in the catch below.
            IPHostEntry entry = Dns.GetHostEntry(ipString);

            if (entry is null)
                return false;
            // Only the first address that passes ValidateIPv4 is used; IPv6 entries fail the
            // pattern and are skipped, and if none passes the method falls through to false.
            foreach (var ip in entry.AddressList)
            {
                if (ValidateIPv4(ip.ToString()))
                {
                    ipFromDNS = ip.ToString();
                    return true;
                }
            }
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            return false;
        }

        return false;
    }

    /// <summary>
    /// Validates an IPv4 address
    /// </summary>
    /// <param name="ipString">IP to validate</param>
    /// <returns>True if IP is a valid IPv4 address, false otherwise</returns>
    private static bool ValidateIPv4(string ipString)
    {
        if (string.IsNullOrWhiteSpace(ipString))
        {
            return false;
        }

        if (!Regex.IsMatch(ipString, IpAddressPattern))
        {
            return false;
        }

        return System.Net.IPAddress.TryParse(ipString, out _);
    }
    #endregion
}
