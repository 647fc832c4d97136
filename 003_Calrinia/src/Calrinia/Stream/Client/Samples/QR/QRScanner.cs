/*
 * Declares an empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace Calrinia.Stream.Client.Samples.QR
{
    public class QRScanner : MonoBehaviour
    {
    }
}
