using MixedReality.Toolkit.SpatialManipulation;
using MixedReality.Toolkit.UX;
using System.Collections;
using UnityEngine;

/// <summary>
/// Places the panel in front of the camera at the near or far distance and scale. It can also
/// attach solvers so the panel follows the user.
/// </summary>
public class PanelViewModeManager : MonoBehaviour
{
    [SerializeField]
    private Transform _cameraTransform;
    [SerializeField]
    private PressableButton _nearFarModeToggle;

    [SerializeField]
    private string _settingsDataPath = "settings";

    [Header("Interaction Mode Parameters")]

    [SerializeField]
    [Space(5)]
    private Vector3 _nearInteractionScale = new Vector3(0.7f, 0.7f, 1);
    [SerializeField]
    private Vector3 _farInteractionScale = new Vector3(2.0f, 2.0f, 1);

    [SerializeField]
    private float _farInteractionModeDistance = 1.5f;
    [SerializeField]
    private float _nearInteractionModeDistance = 0.45f;

    [SerializeField]
    private float _rangeDiffForFollow = 0.1f;

    [Header("Follow User Parameters")]

    [SerializeField]
    [Space(5)]
    private TrackedObjectType _trackedTargetType;

    [SerializeField]
    private DataSourceSettings _settingsDataSource;

    void Start()
    {
        if (_cameraTransform == null)
        {
            _cameraTransform = Camera.main.transform;
        }

        bool nearModeEnabled = (bool)_settingsDataSource.GetValue(_settingsDataPath + ".NearInteractionModeEnabled");
        ChangeViewMode(nearModeEnabled);
    }

    public void ChangeViewMode(bool near)
    {
        float distance = near ? _nearInteractionModeDistance : _farInteractionModeDistance;

        //calculate new position
        var zIncrement = Camera.main.transform.forward.z * distance;
        // Only the horizontal part of the forward vector is used, so the panel stays at eye
        // height. Looking 60° down in far mode places it 1.5 × 0.5 = 0.75 m out.
        var xIncrement = Camera.main.transform.forward.x * distance;

        Vector3 newPosition = new Vector3(Camera.main.transform.position.x + xIncrement, Camera.main.transform.position.y, Camera.main.transform.position.z + zIncrement);

        // Scale and position must be set before FaceUser, which aims from the new position.
        transform.localScale = near ? _nearInteractionScale : _farInteractionScale;
        transform.position = newPosition;

        _nearFarModeToggle?.ForceSetToggled(near);

        //If we changed from far near we don't need to follow the user instead we need to face the user
        FaceUser(near);
    }

    /// <summary>
    /// LookRotation along the camera-to-panel direction makes the panel's forward axis point away
    /// from the user.
    /// </summary>
    public void FaceUser(bool near)
    {
        Vector3 direction = transform.position - Camera.main.transform.position;
        transform.rotation = Quaternion.LookRotation(direction);

        //If we are on near mode we don't want to follow the user but we would like to be looking straight at him so we make a small correction
        if (near)
        {
            // Near mode lowers the panel by 0.1 and tilts it 10° about X.
            transform.position -= new Vector3(0, 0.1f, 0);
            transform.rotation *= Quaternion.Euler(10, 0, 0);
        }
    }

    /// <summary>
    /// If the panel is set up again after the device has been reset, the camera pose may not be valid yet.
    /// To resolve this we wait for the camera pose before calculating the position of the panel.
    /// </summary>
    public IEnumerator ResetPanelPosition(bool nearModeEnabled)
    {
        // Waits while the camera still has the unset pose: at the origin with the identity rotation.
        while (Camera.main.transform.position == Vector3.zero && Camera.main.transform.rotation == Quaternion.identity)
        {
            yield return new WaitForEndOfFrame();
        }

        Debug.Log($"[{nameof(PanelViewModeManager)}]: Position:{Camera.main.transform.position}\nRotation:{Camera.main.transform.rotation}");
        ChangeViewMode(nearModeEnabled);
    }

    /// <summary>
    /// Following adds SolverHandler and Orbital if missing, or reuses them. Turning following off
    /// disables only SolverHandler. The panel is repositioned in both cases.
    /// </summary>
    public void ToggleFollowingUser(bool nearModeEnabled, bool shouldFollow = false)
    {
        float distance = nearModeEnabled ? _nearInteractionModeDistance : _farInteractionModeDistance;

        if (shouldFollow)
        {

            if (!gameObject.TryGetComponent(out SolverHandler solverHandler))
            {
                solverHandler = gameObject.AddComponent<SolverHandler>();
            }

            if (!gameObject.TryGetComponent(out Orbital orbitalSolver))
            {
                orbitalSolver = gameObject.AddComponent<Orbital>();
            }

            solverHandler.enabled = true;
            orbitalSolver.enabled = true;

            solverHandler.TrackedTargetType = _trackedTargetType;

            orbitalSolver.OrientationType = SolverOrientationType.FollowBillboard;
            // The orbit offset along Z equals the distance for the current mode.
            orbitalSolver.WorldOffset = new Vector3(0, 0, distance);
        }
        else if (gameObject.TryGetComponent(out SolverHandler solverHandler))
        {
            solverHandler.enabled = false;
        }

        ChangeViewMode(nearModeEnabled);
    }
}
