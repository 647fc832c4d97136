/*
 * Drives an on-screen legend of the input simulator's controls. At Awake it points each row visual
 * at its input action, gathers the rows into a camera group and a controller group, and subscribes
 * to the simulator's mode-change events. Each event greys or restores the matching group. The
 * controller event also recolors the two hand images and chooses hand or controller sprites. The
 * same handlers run once at startup with the simulator's current settings, so the legend is in
 * step before any event fires.
 */
using Calrinia.Stream;
using Calrinia.Stream.Client.Simulation;
using MixedReality.Toolkit.Input.Simulation;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class LegendUIController : MonoBehaviour
{
    /// <summary>
    /// Filled at Awake, in addition to any entries set in the inspector; every row in this list is
    /// tinted by camera simulation state.
    /// </summary>
    [SerializeField]
    private List<BindingVisualController> _cameraVisuals = new List<BindingVisualController>();
    /// <summary>
    /// After Awake holds the left and right toggle, move and rotate rows, which are tinted by
    /// controller simulation mode.
    /// </summary>
    [SerializeField]
    private List<BindingVisualController> _controllerVisuals = new List<BindingVisualController>();

    [SerializeField]
    private StreamDataMediator _mediator;
    [SerializeField]
    private StreamInputSimulator _simulator;
    [SerializeField]
    private InputActionAsset _inputActions;

    [SerializeField]
    private GameObject _bindingVisualPrefab;

    [SerializeField]
    private GameObject _managerVisualsContainer;
    [Header("Manager")]
    [SerializeField]
    private string _managerActionMapName = "Manager";
    [SerializeField]
    private InputActionReference _managerControllerToggleHMD;
    [SerializeField]
    private BindingVisualController _managerToggleHMDVisual;

    [SerializeField]
    private InputActionReference _managerControllerToggleController;
    [SerializeField]
    private BindingVisualController _managerToggleControllerVisual;

    [SerializeField]
    private InputActionReference _managerControllerToggleMouse;
    [SerializeField]
    private BindingVisualController _managerToggleMouseVisual;


    private int _managerControlCount = 0;


    [SerializeField]
    private GameObject _cameraVisualsContainer;
    [Header("Camera")]
    [SerializeField]
    private string _cameraActionMapName = "Camera";

    /// <summary>
    /// Each InputActionReference below is paired with the row visual that displays it, and
    /// InitializeVisuals makes the pairing.
    /// </summary>
    [SerializeField]
    private InputActionReference _cameraControllerMoveX;
    [SerializeField]
    private BindingVisualController _cameraMoveXVisual;
    [SerializeField]
    private InputActionReference _cameraControllerMoveY;
    [SerializeField]
    private BindingVisualController _cameraMoveYVisual;
    [SerializeField]
    private InputActionReference _cameraControllerMoveZ;
    [SerializeField]
    private BindingVisualController _cameraMoveZVisual;
    [SerializeField]
    private InputActionReference _cameraControllerPitch;
    [SerializeField]
    private BindingVisualController _cameraPitchVisual;
    [SerializeField]
    private InputActionReference _cameraControllerYaw;
    [SerializeField]
    private BindingVisualController _cameraYawVisual;
    [SerializeField]
    private InputActionReference _cameraControllerRoll;
    [SerializeField]
    private BindingVisualController _cameraRollVisual;

    private int _cameraControlCount = 0;


    [Header("Left Controller")]

    [SerializeField]
    private GameObject _leftControllerVisualsContainer;
    [SerializeField]
    private string _leftControllerActionMapName = "Left Hand";

    [SerializeField]
    private InputActionReference _leftControllerToggle;
    [SerializeField]
    private BindingVisualController _leftToggleVisual;

    [SerializeField]
    private InputActionReference _leftControllerMoveX;
    [SerializeField]
    private BindingVisualController _leftMoveXVisual;
    [SerializeField]
    private InputActionReference _leftControllerMoveY;
    [SerializeField]
    private BindingVisualController _leftMoveYVisual;
    [SerializeField]
    private InputActionReference _leftControllerMoveZ;
    [SerializeField]
    private BindingVisualController _leftMoveZVisual;
    [SerializeField]
    private InputActionReference _leftControllerPitch;
    [SerializeField]
    private BindingVisualController _leftPitchVisual;
    [SerializeField]
    private InputActionReference _leftControllerYaw;
    [SerializeField]
    private BindingVisualController _leftYawVisual;
    [SerializeField]
    private InputActionReference _leftControllerRoll;
    [SerializeField]
    private BindingVisualController _leftRollVisual;

    [SerializeField]
    private InputActionReference _leftControllerGrip;
    [SerializeField]
    private BindingVisualController _leftGripVisual;
    [SerializeField]
    private InputActionReference _leftControllerTrigger;
    [SerializeField]
    private BindingVisualController _leftTriggerVisual;
    [SerializeField]
    private InputActionReference _leftControllerPoseChange;
    [SerializeField]
    private BindingVisualController _leftPoseChangeVisual;

    /// <summary>
    /// Hand images that are recolored and given new sprites by controller mode; only the right one
    /// is also mirrored.
    /// </summary>
    [SerializeField]
    private Image _leftControllerVisual;
    /// <summary>
    /// Used in MotionController mode; any other enabled mode uses the hand icons.
    /// </summary>
    public Sprite LeftHandIcon;
    public Sprite LeftControllerIcon;


    [Header("Right Controller")]
    [SerializeField]
    private GameObject _rightControllerVisualsContainer;
    [SerializeField]
    private string _rightControllerActionMapName = "Right Hand";

    [SerializeField]
    private InputActionReference _rightControllerToggle;
    [SerializeField]
    private BindingVisualController _rightToggleVisual;

    [SerializeField]
    private InputActionReference _rightControllerMoveX;
    [SerializeField]
    private BindingVisualController _rightMoveXVisual;
    [SerializeField]
    private InputActionReference _rightControllerMoveY;
    [SerializeField]
    private BindingVisualController _rightMoveYVisual;
    [SerializeField]
    private InputActionReference _rightControllerMoveZ;
    [SerializeField]
    private BindingVisualController _rightMoveZVisual;
    [SerializeField]
    private InputActionReference _rightControllerPitch;
    [SerializeField]
    private BindingVisualController _rightPitchVisual;
    [SerializeField]
    private InputActionReference _rightControllerYaw;
    [SerializeField]
    private BindingVisualController _rightYawVisual;
    [SerializeField]
    private InputActionReference _rightControllerRoll;
    [SerializeField]
    private BindingVisualController _rightRollVisual;

    [SerializeField]
    private InputActionReference _rightControllerGrip;
    [SerializeField]
    private BindingVisualController _rightGripVisual;
    [SerializeField]
    private InputActionReference _rightControllerTrigger;
    [SerializeField]
    private BindingVisualController _rightTriggerVisual;
    [SerializeField]
    private InputActionReference _rightControllerPoseChange;
    [SerializeField]
    private BindingVisualController _rightPoseChangeVisual;

    [SerializeField]
    private Image _rightControllerVisual;
    public Sprite RightHandIcon;
    public Sprite RightControllerIcon;

    /// <summary>
    /// Applied only to the two hand images; the rows take their tints from their own color blocks.
    /// </summary>
    public Color EnabledVisualColor;
    public Color DisabledVisualColor;


    void Awake()
    {
        _simulator.CameraSimulationModeChanged += _simulator_CameraSimulationModeChanged;
        _simulator.ControllerSimulationModeChanged += _simulator_ControllerSimulationModeChanged;
        _simulator.SpatialMouseModeChanged += _simulator_SpatialMouseModeChanged;
        InitializeVisuals();
        // Runs after InitializeVisuals so the startup tint reaches the rows added to the lists at
        // Awake.
        UpdateVisualsStatus();
    }

    private void UpdateVisualsStatus()
    {
        // Only the left controller's mode is read, and it is applied to both hands because the
        // handler takes one mode for both.
        ControllerSimulationMode controllerMode = _simulator.LeftControllerSettings.SimulationMode;
        // Calls the handlers directly with current values, taking the same path as a real event.
        _simulator_ControllerSimulationModeChanged(controllerMode);

        bool camMode = _simulator.CameraSettings.SimulationEnabled;
        _simulator_CameraSimulationModeChanged(camMode);

        bool mouseMode = _simulator.SpatialMouseEnabled;
        _simulator_SpatialMouseModeChanged(mouseMode);
    }

    private void _simulator_SpatialMouseModeChanged(bool mouseEnabled)
    {
        // Hides the system cursor while spatial mouse simulation is on and shows it again when it
        // is off.
        Cursor.visible = !mouseEnabled;
        // Only the mouse toggle row follows this mode.
        _managerToggleMouseVisual.SetControlsActive(mouseEnabled);
    }

    private void _simulator_ControllerSimulationModeChanged(ControllerSimulationMode newMode)
    {
        // Every mode other than Disabled counts as enabled, so hand modes and motion-controller
        // mode both light up the controller rows.
        bool controllersEnabled = newMode != ControllerSimulationMode.Disabled;
        foreach (BindingVisualController controller in _controllerVisuals)
        {
            controller.SetControlsActive(controllersEnabled);
        }

        if (controllersEnabled)
        {
            _leftControllerVisual.color = EnabledVisualColor;
            _rightControllerVisual.color = EnabledVisualColor;

            // For example, MotionController picks RightControllerIcon and LeftControllerIcon, and
            // any other enabled mode picks RightHandIcon and LeftHandIcon.
            _rightControllerVisual.sprite = newMode == ControllerSimulationMode.MotionController ? RightControllerIcon : RightHandIcon;
            _leftControllerVisual.sprite = newMode == ControllerSimulationMode.MotionController ? LeftControllerIcon : LeftHandIcon;

            // Outside MotionController mode the right image is mirrored on X; MotionController
            // restores unit scale. The left image is never scaled here.
            _rightControllerVisual.transform.localScale = newMode == ControllerSimulationMode.MotionController ? Vector3.one : new Vector3(-1, 1, 1);
        }   
        else
        {
            // When disabled only the colors change; the sprites and the right image's scale keep
            // their last enabled values.
            _leftControllerVisual.color = DisabledVisualColor;
            _rightControllerVisual.color = DisabledVisualColor;
        }             
    }

    private void _simulator_CameraSimulationModeChanged(bool camEnabled)
    {
        // Tints every entry in the camera list, including the manager HMD toggle row added at
        // Awake.
        foreach (BindingVisualController camVisual in _cameraVisuals)
        {
            camVisual.SetControlsActive(camEnabled);
        }
    }



    /// <summary>
    /// Runs once from Awake. The lists are appended to and never cleared, so a second call would
    /// add each row again.
    /// </summary>
    private void InitializeVisuals()
    {
        // InputActionReference converts implicitly to its InputAction, so each row receives the
        // referenced action itself.
        _managerToggleHMDVisual.UpdateAction(_managerControllerToggleHMD);
        _managerToggleControllerVisual.UpdateAction(_managerControllerToggleController);
        _managerToggleMouseVisual.UpdateAction(_managerControllerToggleMouse);

        _cameraMoveXVisual.UpdateAction(_cameraControllerMoveX);
        _cameraMoveYVisual.UpdateAction(_cameraControllerMoveY);
        _cameraMoveZVisual.UpdateAction(_cameraControllerMoveZ);
        _cameraPitchVisual.UpdateAction(_cameraControllerPitch);
        _cameraYawVisual.UpdateAction(_cameraControllerYaw);
        _cameraRollVisual.UpdateAction(_cameraControllerRoll);

        // The HMD toggle row from the manager group joins the camera group, so it follows camera
        // simulation state.
        _cameraVisuals.Add(_managerToggleHMDVisual);
        _cameraVisuals.Add(_cameraMoveXVisual);
        _cameraVisuals.Add(_cameraMoveYVisual);
        _cameraVisuals.Add(_cameraMoveZVisual);
        _cameraVisuals.Add(_cameraPitchVisual);
        _cameraVisuals.Add(_cameraYawVisual);
        _cameraVisuals.Add(_cameraRollVisual);


        _leftToggleVisual.UpdateAction(_leftControllerToggle);
        _leftMoveXVisual.UpdateAction(_leftControllerMoveX);
        _leftMoveYVisual.UpdateAction(_leftControllerMoveY);
        _leftMoveZVisual.UpdateAction(_leftControllerMoveZ);
        _leftPitchVisual.UpdateAction(_leftControllerPitch);
        _leftYawVisual.UpdateAction(_leftControllerYaw);
        _leftRollVisual.UpdateAction(_leftControllerRoll);

        // Left rows are appended before right rows, and each side adds its toggle, move X/Y/Z,
        // pitch, yaw and roll rows in that order.
        _controllerVisuals.Add(_leftToggleVisual);
        _controllerVisuals.Add(_leftMoveXVisual);
        _controllerVisuals.Add(_leftMoveYVisual);
        _controllerVisuals.Add(_leftMoveZVisual);
        _controllerVisuals.Add(_leftPitchVisual);
        _controllerVisuals.Add(_leftYawVisual);
        _controllerVisuals.Add(_leftRollVisual);

        _rightToggleVisual.UpdateAction(_rightControllerToggle);
        _rightMoveXVisual.UpdateAction(_rightControllerMoveX);
        _rightMoveYVisual.UpdateAction(_rightControllerMoveY);
        _rightMoveZVisual.UpdateAction(_rightControllerMoveZ);
        _rightPitchVisual.UpdateAction(_rightControllerPitch);
        _rightYawVisual.UpdateAction(_rightControllerYaw);
        _rightRollVisual.UpdateAction(_rightControllerRoll);

        _controllerVisuals.Add(_rightToggleVisual);
        _controllerVisuals.Add(_rightMoveXVisual);
        _controllerVisuals.Add(_rightMoveYVisual);
        _controllerVisuals.Add(_rightMoveZVisual);
        _controllerVisuals.Add(_rightPitchVisual);
        _controllerVisuals.Add(_rightYawVisual);
        _controllerVisuals.Add(_rightRollVisual);
    }

    /// <summary>
    /// The simulator gets the inverse flag: true when the panel loses focus and false when it gains
    /// focus.
    /// </summary>
    public void FocusOnPanel(bool focused)
    {
        _simulator.OnFocusChanged(!focused);
    }

    /// <summary>
    /// Points every manager, camera and hand row at its action again without touching the group
    /// lists, so unlike InitializeVisuals it can run repeatedly.
    /// </summary>
    private void UpdateVisuals()
    {
        _managerToggleHMDVisual.UpdateAction(_managerControllerToggleHMD);
        _managerToggleControllerVisual.UpdateAction(_managerControllerToggleController);
        _managerToggleMouseVisual.UpdateAction(_managerControllerToggleMouse);

        _cameraMoveXVisual.UpdateAction(_cameraControllerMoveX);
        _cameraMoveYVisual.UpdateAction(_cameraControllerMoveY);
        _cameraMoveZVisual.UpdateAction(_cameraControllerMoveZ);
        _cameraPitchVisual.UpdateAction(_cameraControllerPitch);
        _cameraYawVisual.UpdateAction(_cameraControllerYaw);
        _cameraRollVisual.UpdateAction(_cameraControllerRoll);

        _leftToggleVisual.UpdateAction(_leftControllerToggle);
        _leftMoveXVisual.UpdateAction(_leftControllerMoveX);
        _leftMoveYVisual.UpdateAction(_leftControllerMoveY);
        _leftMoveZVisual.UpdateAction(_leftControllerMoveZ);
        _leftPitchVisual.UpdateAction(_leftControllerPitch);
        _leftYawVisual.UpdateAction(_leftControllerYaw);
        _leftRollVisual.UpdateAction(_leftControllerRoll);

        _rightToggleVisual.UpdateAction(_rightControllerToggle);
        _rightMoveXVisual.UpdateAction(_rightControllerMoveX);
        _rightMoveYVisual.UpdateAction(_rightControllerMoveY);
        _rightMoveZVisual.UpdateAction(_rightControllerMoveZ);
        _rightPitchVisual.UpdateAction(_rightControllerPitch);
        _rightYawVisual.UpdateAction(_rightControllerYaw);
        _rightRollVisual.UpdateAction(_rightControllerRoll);
    }


}
