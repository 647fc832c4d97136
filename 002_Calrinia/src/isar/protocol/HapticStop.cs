#pragma warning disable 1591

namespace isar.protocol
{

using global::FlatBuffers;

/// <summary>
/// Read view over a stop command, which carries only the controller identifier, handedness and
/// channel.
/// </summary>
public struct HapticStop : IFlatbufferObject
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
  /// Parses the root <see cref="HapticStop"/> and returns it.
  /// </summary>
  public static HapticStop GetRootAsHapticStop(ByteBuffer _bb) { return GetRootAsHapticStop(_bb, default); }

  /// <summary>
  /// Parses the root <see cref="HapticStop"/> into the given instance and returns it.
  /// </summary>
  public static HapticStop GetRootAsHapticStop(ByteBuffer _bb, HapticStop obj) { return (obj.__assign((_bb.GetInt(_bb.Position) + _bb.Position), _bb)); }
  /// <summary>
  /// Initializes the flatbuffer table object using the buffer and offset <see cref="T:System.Int32"/>
  /// </summary>
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

  /// <summary>
  /// Assigns a existing <see cref="HapticStop"/> and flatbuffer to the pointer references.
  /// </summary>
  public HapticStop __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Controller identifier associated with the corresponding TransformNode and InteractionSource state presented to the render client
  /// </summary>
  public uint ControllerIdentifier { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  /// <summary>
  /// Missing fields read as their defaults: identifier 0, Unspecified handedness and Body channel.
  /// Because the builder leaves out values equal to these defaults, a stop built with no arguments
  /// has no fields at all and still reads back the same.
  /// </summary>
  public SpatialInteractionSourceHandedness Handedness { get { int o = __p.__offset(6); return o != 0 ? (SpatialInteractionSourceHandedness)__p.bb.GetInt(o + __p.bb_pos) : SpatialInteractionSourceHandedness.Unspecified; } }
  public HapticChannel Channel { get { int o = __p.__offset(8); return o != 0 ? (HapticChannel)__p.bb.GetUint(o + __p.bb_pos) : HapticChannel.Body; } }

  public static Offset<HapticStop> CreateHapticStop(FlatBufferBuilder builder,
      uint controllerIdentifier = 0,
      SpatialInteractionSourceHandedness handedness = SpatialInteractionSourceHandedness.Unspecified,
      HapticChannel channel = HapticChannel.Body) {
    // Three slots cover field indices 0 to 2, and each Add call must use an index below this
    // count.
    builder.StartTable(3);
    HapticStop.AddChannel(builder, channel);
    HapticStop.AddHandedness(builder, handedness);
    HapticStop.AddControllerIdentifier(builder, controllerIdentifier);
    return HapticStop.EndHapticStop(builder);
  }

  /// <summary>
  /// Start, the Add calls and End must run in that order, with no other table or vector started in
  /// between.
  /// </summary>
  public static void StartHapticStop(FlatBufferBuilder builder) { builder.StartTable(3); }
  public static void AddControllerIdentifier(FlatBufferBuilder builder, uint controllerIdentifier) { builder.AddUint(0, controllerIdentifier, 0); }
  public static void AddHandedness(FlatBufferBuilder builder, SpatialInteractionSourceHandedness handedness) { builder.AddInt(1, (int)handedness, 0); }
  public static void AddChannel(FlatBufferBuilder builder, HapticChannel channel) { builder.AddUint(2, (uint)channel, 0); }
  public static Offset<HapticStop> EndHapticStop(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<HapticStop>(o);
  }
}

}
