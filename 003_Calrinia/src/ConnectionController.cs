/*
 * Starts a connection to the address typed in a text field, either from a UI button or from a
 * bound input action. Both routes end in ConnectButtonClicked, which hands the text to a
 * ConnectionManager; one is searched for in the scene when none is assigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

public class ConnectionController : MonoBehaviour
{

    [SerializeField]
    private ConnectionManager _connectionManager;
    [SerializeField]
    private InputActionReference _connectActionReference;
    [SerializeField]
    private TMP_InputField _ipInputField;

    void OnEnable()
    {
        if (_connectionManager == null)
        {
            _connectionManager = FindObjectOfType<ConnectionManager>();
        }
        // Subscribed on enable and removed in OnDisable, so a disabled object stops reacting to
        // the action; the action reference must be assigned.
        _connectActionReference.action.performed += SubmitAction_performed;

    }

    private void SubmitAction_performed(InputAction.CallbackContext obj)
    {
        ConnectButtonClicked();
    }

    private void OnDisable()
    {
        _connectActionReference.action.performed -= SubmitAction_performed;
    }

    public void ConnectButtonClicked()
    {
        // Does nothing when no manager was found or no field is set; the text is passed on exactly
        // as typed.
        if (_connectionManager != null && _ipInputField != null)
        {
            _connectionManager.Connect(_ipInputField.text);
        }
    }

}
