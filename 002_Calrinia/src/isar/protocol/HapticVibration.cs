#pragma warning disable 1591

namespace isar.protocol
{

using global::FlatBuffers;

/// <summary>
/// Read view over a single-frequency vibration command.
/// </summary>
public struct HapticVibration : IFlatbufferObject
{
  private Table __p;

  /// <summary>
  /// Gets a reference to the underlying <see cref="T:FlatBuffers.ByteBuffer"/>, which is used to read the buffers state.
  /// </summary>
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() {
    FlatBufferConstants.FLATBUFFERS_1_12_0();
  }
  /// <summary>
  /// Parses the root <see cref="HapticVibration"/> and returns it.
  /// </summary>
  public static HapticVibration GetRootAsHapticVibration(ByteBuffer _bb) { return GetRootAsHapticVibration(_bb, default); }

  /// <summary>
  /// Parses the root <see cref="HapticVibration"/> into the given instance and returns it.
  /// </summary>
  public static HapticVibration GetRootAsHapticVibration(ByteBuffer _bb, HapticVibration obj) { return (obj.__assign((_bb.GetInt(_bb.Position) + _bb.Position), _bb)); }
  /// <summary>
  /// Initializes the flatbuffer table object using the buffer and offset <see cref="T:System.Int32"/>
  /// </summary>
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

  /// <summary>
  /// Assigns a existing <see cref="HapticVibration"/> and flatbuffer to the pointer references.
  /// </summary>
  public HapticVibration __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Controller identifier associated with the corresponding TransformNode and InteractionSource state presented to the render client
  /// </summary>
  public uint ControllerIdentifier { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public SpatialInteractionSourceHandedness Handedness { get { int o = __p.__offset(6); return o != 0 ? (SpatialInteractionSourceHandedness)__p.bb.GetInt(o + __p.bb_pos) : SpatialInteractionSourceHandedness.Unspecified; } }
  public HapticChannel Channel { get { int o = __p.__offset(8); return o != 0 ? (HapticChannel)__p.bb.GetUint(o + __p.bb_pos) : HapticChannel.Body; } }
  /// <summary>
  /// Duration is 64-bit, and Frequency and Amplitude are 32-bit floats. All three read as 0 when
  /// missing, so a sent 0 looks the same as a field that was never sent.
  /// </summary>
  public long Duration { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  public float Frequency { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : (float)0.0f; } }
  public float Amplitude { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : (float)0.0f; } }

  public static Offset<HapticVibration> CreateHapticVibration(FlatBufferBuilder builder,
      uint controllerIdentifier = 0,
      SpatialInteractionSourceHandedness handedness = SpatialInteractionSourceHandedness.Unspecified,
      HapticChannel channel = HapticChannel.Body,
      long duration = 0,
      float frequency = 0.0f,
      float amplitude = 0.0f) {
    // Duration goes first because it is the only 8-byte field, which keeps it aligned without
    // padding between the 4-byte fields. Six slots cover indices 0 to 5.
    builder.StartTable(6);
    HapticVibration.AddDuration(builder, duration);
    HapticVibration.AddAmplitude(builder, amplitude);
    HapticVibration.AddFrequency(builder, frequency);
    HapticVibration.AddChannel(builder, channel);
    HapticVibration.AddHandedness(builder, handedness);
    HapticVibration.AddControllerIdentifier(builder, controllerIdentifier);
    return HapticVibration.EndHapticVibration(builder);
  }

  /// <summary>
  /// Use Start, the Add calls and End to set fields one at a time. Any field not added reads back
  /// as its default.
  /// </summary>
  public static void StartHapticVibration(FlatBufferBuilder builder) { builder.StartTable(6); }
  public static void AddControllerIdentifier(FlatBufferBuilder builder, uint controllerIdentifier) { builder.AddUint(0, controllerIdentifier, 0); }
  public static void AddHandedness(FlatBufferBuilder builder, SpatialInteractionSourceHandedness handedness) { builder.AddInt(1, (int)handedness, 0); }
  public static void AddChannel(FlatBufferBuilder builder, HapticChannel channel) { builder.AddUint(2, (uint)channel, 0); }
  public static void AddDuration(FlatBufferBuilder builder, long duration) { builder.AddLong(3, duration, 0); }
  /// <summary>
  /// The default is the double 0.0, so a zero frequency or amplitude is left out of the buffer.
  /// </summary>
  public static void AddFrequency(FlatBufferBuilder builder, float frequency) { builder.AddFloat(4, frequency, 0.0); }
  public static void AddAmplitude(FlatBufferBuilder builder, float amplitude) { builder.AddFloat(5, amplitude, 0.0); }
  public static Offset<HapticVibration> EndHapticVibration(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<HapticVibration>(o);
  }
}

}
