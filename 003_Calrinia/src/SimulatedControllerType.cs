/*
 * Serializable enum naming nine device models, numbered from zero in declaration order.
 */
using System;

[Serializable]
public enum SimulatedControllerType
{
    Quest3,
    QuestPro,
    MagicLeap2,
    Quest2,
    Lenovo_VRX,
    Pico_4_Ultra,
    HTC_Vive_Focus_3,
    HTC_Vive_Focus_Vision,
    Meta_Quest_3S
}
