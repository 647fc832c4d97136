using Calrinia.Stream.Native;
using Calrinia.Stream.Native.Input;
using Calrinia.Stream.Utils;
using System;
using System.Runtime.InteropServices;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace Calrinia.Stream.Client
{
    /// <summary>
    /// Class to handle Pose and Texture updates.
    /// </summary>
    public class StreamDataManager
    {
        private ClientApi _clientApi;
        private IsarXrPose_Deprecated _currentPoseDeprecated;
        private IsarXrPose _currentPose;
        private IsarHeadPose _headPose;
        private IsarSpatialInput spatialInput;
        private IsarAxis1D[] _axis1Ds;
        private IsarAxis2D[] _axis2Ds;
        private IsarButton[] _buttons;
        private IsarHandPose _handPose;
        private IsarPose _controllerPose;
        private IsarPose _pointerPose;

        //We only want to send one `DetectedSource` event per controller, which means per handedness (left and right).
        private bool[] _detectedSent = new bool[2];
        private long _lastFrameTimestamp;
        private int timestamp;
        private Texture2D _outputTexture2D;

        /// <summary>
        /// Specify the resolution width.
        /// </summary>
        public uint Width = 1920;

        /// <summary>
        /// Specify the resolution height.
        /// </summary>
        public uint Height = 1080;

        /// <summary>
        /// Creates a new data manager that works with the given client api.
        /// </summary>
        internal StreamDataManager(ClientApi clientApi)
        {
            _headPose = new IsarHeadPose();
            _clientApi = clientApi;
        }

        /// <summary>
        /// Deprecated version of the IsarXrPose. We will push this to the host if we detect an older version.
        /// </summary>
        public IsarXrPose_Deprecated CurrentPose_Deprecated { get { return _currentPoseDeprecated; } }
        /// <summary>
        /// The pose of the device defined by the client.
        /// </summary>
        public IsarXrPose CurrentPose { get { return _currentPose; } }

        readonly object _updateControllerDataLock = new();
        internal void UpdateControllerData(StreamControllerEventArguments args, IsarHandle isarHandle)
        {
            lock (_updateControllerDataLock)
            {
                _axis1Ds = new IsarAxis1D[2];

                _axis1Ds[0] = new IsarAxis1D();
                // Handedness is used as 1 for left and 2 for right here, so subtracting one gives
                // an index of 0 or 1 into the per-hand arrays; any other value would go out of
                // range in _detectedSent.
                _axis1Ds[0].identifier = (uint)(args.Handedness - 1);
                _axis1Ds[0].value = args.ControllerState.trigger;

                _axis1Ds[1] = new IsarAxis1D();
                // Grip identifiers follow the two trigger identifiers: with handedness 1 the
                // trigger gets 0 and the grip gets 2, and with handedness 2 they get 1 and 3.
                _axis1Ds[1].identifier = (uint)(2 + (args.Handedness - 1));
                _axis1Ds[1].value = args.ControllerState.grip;

                // Empty arrays are still pinned and passed, and their lengths of zero are passed
                // with them.
                _axis2Ds = new IsarAxis2D[0];
                _buttons = new IsarButton[0];

                // The arrays are pinned so the garbage collector cannot move them while the native
                // call reads them through raw addresses; every handle is freed in the finally
                // block below.
                GCHandle axis2DsHandle = GCHandle.Alloc(_axis2Ds, GCHandleType.Pinned);
                GCHandle axis1DsHandle = GCHandle.Alloc(_axis1Ds, GCHandleType.Pinned);
                GCHandle buttonsHandle = GCHandle.Alloc(_buttons, GCHandleType.Pinned);

                _handPose = new IsarHandPose();
                _handPose.JointPoses = args.HandJoints;

                _controllerPose = new Pose(args.ControllerPosition, args.ControllerRotation).ToIsar();
                _pointerPose = new Pose(args.ControllerState.pointerPosition, args.ControllerState.pointerRotation).ToIsar();

                // The type actually sent can differ from the event type, because an update for a
                // hand that has not yet been announced is turned into a detection.
                var type = args.EventType;
                switch (args.EventType)
                {
                    case IsarInputType.SourceDetected:
                        _detectedSent[args.Handedness - 1] = true;
                        break;
                    case IsarInputType.SourceLost:
                        _detectedSent[args.Handedness - 1] = false;
                        break;
                    case IsarInputType.SourceUpdated:
                        //Double check that there has been a SourceDetect event sent before sending an update.
                        if (!_detectedSent[args.Handedness - 1])
                        {
                            type = IsarInputType.SourceDetected;
                            _detectedSent[args.Handedness - 1] = true;
                        }
                        break;
                    case IsarInputType.SourceReleased:
                    default:
                        break;
                }

                try
                {
                    IsarError status = StreamApi.SendSpatialInput(isarHandle,
                        type,
                        args.ControllerType,
                        args.Handedness,
                        _headPose,
                        _controllerPose,
                        _pointerPose,
                        _handPose,
                        buttonsHandle.AddrOfPinnedObject(),
                        (uint)_buttons.Length,
                        axis1DsHandle.AddrOfPinnedObject(),
                        (uint)_axis1Ds.Length,
                        axis2DsHandle.AddrOfPinnedObject(),
                        (uint)_axis2Ds.Length,
                        args.TipPose);
                    if (status != IsarError.eNone)
                    {
                        // If a detection fails to send, the hand is marked as not announced again,
                        // so the next update retries the detection.
                        if (type == IsarInputType.SourceDetected)
                        {
                            _detectedSent[args.Handedness - 1] = false;
                        }
                        Debug.LogError($"[StreamDataManager]: Could not send {args.Handedness} hand ({type}) data. Error : {status}");
                    }
                }
                finally
                {
                    axis1DsHandle.Free();
                    axis2DsHandle.Free();
                    buttonsHandle.Free();
                }
            }
        }


        /// <summary>
        /// Sets the new headpose data. This checks if it should use the deprecated headpose.
        /// </summary>
        internal void UpdateHeadPose(bool shouldUseDeprecated)
        {
            // This assumes a camera tagged as main exists; without one, camera is null and the
            // property reads below throw.
            var camera = Camera.main;
            //It is an older version and we should use the deprecated headpose to prevent crashes.
            if (shouldUseDeprecated)
            {
                FillOldHeadPoseData(camera);
                return;
            }

            // The same field of view and pose are used for both eyes, because the desktop view is
            // a single camera.
            var fov = new IsarFov(camera, Width, Height);
            IsarPose pose = new IsarPose();
            pose.Position = camera.transform.position.ToRightHanded().ToIsar();
            pose.Orientation = camera.transform.rotation.ToRightHanded().ToIsar();
            _currentPose.fovLeft = fov;
            _currentPose.fovRight = fov;
            _currentPose.poseLeft = pose;
            _currentPose.poseRight = pose;
            // DateTime ticks are 100 ns each, so multiplying by 100 gives nanoseconds. For
            // example, 5 ticks become 500 ns. They are counted from the Unix epoch, so the
            // nanoseconds fit in 64 bits.
            _currentPose.poseTimestamp = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks * 100;
            // The timestamp of the last pulled frame goes with the pose, so the host can match
            // this pose to the frame it belongs to.
            _currentPose.frameTimestamp = _lastFrameTimestamp;
        }

        private void FillOldHeadPoseData(Camera camera)
        {
            _currentPoseDeprecated.timestamp = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks * 100;

            var viewLeftMatrix = Matrix4x4.TRS(camera.transform.position.ToRightHanded(), camera.transform.rotation.ToRightHanded(), Vector3.one);
            // The camera transform is inverted to give the view matrix, which maps world space
            // into camera space.
            viewLeftMatrix = Matrix4x4.Inverse(viewLeftMatrix);
            var isarViewLeftMat = new IsarMatrix4x4(viewLeftMatrix);

            // The aspect ratio comes from the configured resolution, not from the window. For
            // example, 1920 / 1080 gives about 1.78.
            var projLeft = Matrix4x4.Perspective(camera.fieldOfView, Width / (float)Height, camera.nearClipPlane, camera.farClipPlane);
            var isarProjLeftMat = new IsarMatrix4x4(projLeft);

            _currentPoseDeprecated.viewLeft = isarViewLeftMat;
            _currentPoseDeprecated.viewRight = isarViewLeftMat;
            _currentPoseDeprecated.projLeft = isarProjLeftMat;
            _currentPoseDeprecated.projRight = isarProjLeftMat;
        }


        /// <summary>
        /// The Output Texture that is acquired from the <see cref="Client.StreamClient"/>
        /// </summary>
        internal Texture2D OutputTexture { get { return _outputTexture2D; } }

        /// <summary>
        /// Pull the next frame from the render stream, and distributes it based on the graphics api it
        /// has received.
        /// </summary>
        internal unsafe bool TryToPullFrame(IsarHandle connectionHandle)
        {
            try
            {
                IsarError error = PullFrame(connectionHandle, out var isarFrame);

                // Frames from any graphics API other than Unity are dropped, and no texture is
                // changed.
                if (error != IsarError.eNone || isarFrame.graphicsApiType != IsarGraphicsApiType.Unity)
                {
                    return false;
                }

                TextureFormat format = Convert(isarFrame.frameInfo.format);

                // Frames in an RGBA format are wrapped as an external texture with no CPU copy.
                // Any other format is copied through the CPU into an RGBA32 texture.
                if (format == TextureFormat.RGBA32 || format == TextureFormat.RGBA64)
                {
                    //Create Texture2D
                    if (_outputTexture2D == null)
                    {
                        // The texture is created once at the even Width × Height the stream is
                        // configured with (see RenderConfig). Later frames only swap the native
                        // pointer, so changing Width or Height afterwards does not resize it.
                        _outputTexture2D = Texture2D.CreateExternalTexture((int)(Width + Width % 2), (int)(Height + Height % 2), format, false, false, isarFrame.graphics.d3d11.frame);
                    }
                    else
                    {
                        _outputTexture2D.UpdateExternalTexture(isarFrame.graphics.d3d11.frame);
                    }
                }
                else
                {
                    if (_outputTexture2D == null)
                    {
                        _outputTexture2D = new Texture2D((int)(Width + Width % 2), (int)(Height + Height % 2), TextureFormat.RGBA32, false);
                    }


                    // The native side writes straight into the texture's own memory, and Apply
                    // then uploads it to the GPU.
                    NativeArray<byte> rawTextureData = _outputTexture2D.GetRawTextureData<byte>();
                    if (rawTextureData.Length == 0)
                        return false;
                    if (!TryAcquireLatestFrameBuffer(connectionHandle, IsarTextureFormat.RGBA32, (IntPtr)rawTextureData.GetUnsafePtr(), rawTextureData.Length))
                    {
                        return false;
                    }

                    _outputTexture2D.Apply();
                }

                // This is reached only after a successful pull, so a failed pull keeps the
                // previous timestamp.
                _lastFrameTimestamp = isarFrame.frameInfo.pose.frameTimestamp;

                return error == IsarError.eNone;
            }
            catch (Exception ex)
            {
                Debug.LogError("[StreamDataManager]: " + ex.Message);
                // The exception is logged and then rethrown, so the caller still decides how to
                // handle it.
                throw;
            }

        }

        /// <summary>
        /// Acquires the latest frame buffer. The unmanaged data array is filled with image information from the isar engine. The data gets directly filled and transfered using unmanaged memory.
        /// </summary>

        private bool TryAcquireLatestFrameBuffer(IsarHandle connectionHandle, IsarTextureFormat formatToGrab, nint unmanagedData, int unmanagedDataSize)
        {
            if (connectionHandle.IsInvalid)
            {
                return false;
            }
            IsarError error = _clientApi.AcquireCpuImage(connectionHandle, formatToGrab, unmanagedData, (uint)unmanagedDataSize);
            return error == IsarError.eNone;
        }

        private IsarError PullFrame(IsarHandle connectionHandle, out IsarGraphicsApiFrame isarFrame)
        {
            return _clientApi.PullFrame(connectionHandle, out isarFrame);
        }

        private static TextureFormat Convert(IsarTextureFormat format)
        {
            switch (format)
            {
                case IsarTextureFormat.NV12:
                    // This maps NV12 to YUY2, but only the two RGBA formats take the external
                    // texture path; YUY2 goes through the CPU copy.
                    return TextureFormat.YUY2;
                case IsarTextureFormat.RGBA32:
                    return TextureFormat.RGBA32;
                case IsarTextureFormat.RGBA64:
                    return TextureFormat.RGBA64;
                default:
                    // An unknown format throws, and TryToPullFrame logs the exception and rethrows
                    // it.
                    throw new ArgumentException($"Unsupported format {format}, cannot convert.", nameof(format));
            }
        }

        /// <summary>
        /// Converts the width and height to be even so h265 and h264 can use the values. If the resolution is odd, the encoders do not work and fail.
        /// </summary>
        internal RenderConfig RenderConfig(uint bitrate, bool depth)
        {
            // Odd sizes are rounded up by one. For example, 1081 becomes 1082.
            uint widthEven = Width % 2 == 0 ? Width : Width + 1;
            uint heightEven = Height % 2 == 0 ? Height : Height + 1;

            return new RenderConfig
            {
                width = widthEven,
                height = heightEven,
                numViews = 1,
                encoderBitrateKbps = bitrate,
                framerate = 60,
                depthEnabled = depth ? 1u : 0u,
                posePredictionEnabled = 0,
            };
        }

        /// <summary>
        /// Cleans up the output texture
        /// </summary>
        internal void Cleanup()
        {
            if (_outputTexture2D != null)
                UnityEngine.Object.Destroy(_outputTexture2D);
            _outputTexture2D = null;
        }
    }
}
