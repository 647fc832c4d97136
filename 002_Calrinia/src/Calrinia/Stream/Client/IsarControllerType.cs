namespace Calrinia.Stream.Client
{
    /// <summary>
    /// The type of the controller to identify usage of problematic reference frames or handedness. Type and handedness are also needed for correct order of the streams of 1d and 2d axis data.
    /// </summary>
    public enum IsarControllerType
    {
        IsarXRControllerType_HoloLens_Hands = 0,
        IsarXRControllerType_Meta_Quest_Hands,

        IsarXRControllerType_Meta_Quest_2_Controller,
        IsarXRControllerType_Magic_Leap_2_Hands,

        IsarXRControllerType_Magic_Leap_2_Controller,
        IsarXRControllerType_Meta_Quest_Pro_Controller,

        IsarXRControllerType_Meta_Quest_3_Controller,
        IsarXRControllerType_Lenovo_VRX_Hands,

        IsarXRControllerType_Lenovo_VRX_Controller,
        IsarXRControllerType_Logitech_MX_Ink_Stylus,

        IsarXRControllerType_Pico_4_Ultra_Hands,
        IsarXRControllerType_Pico_4_Ultra_Controller,

        IsarXRControllerType_HTC_Vive_Focus_Hands,
        IsarXRControllerType_HTC_Vive_Focus_3_Controller,

        IsarXRControllerType_HTC_Vive_Focus_Vision_Controller,
        IsarXRControllerType_Meta_Quest_3S_Controller,
    }
}
