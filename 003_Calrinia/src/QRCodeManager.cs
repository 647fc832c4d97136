/*
 * Singleton that holds a reticle prefab and the currently active reticle object.
 */
using UnityEngine;

public class QRCodeManager : Singleton<QRCodeManager>
{
    public GameObject ReticlePrefab;
    public GameObject ActiveReticle;
}
