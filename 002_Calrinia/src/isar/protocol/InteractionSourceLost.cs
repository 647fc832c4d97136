#pragma warning disable 1591

namespace isar.protocol
{

using global::FlatBuffers;

/// <summary>
/// A one-field table pointing to a separately stored InteractionSourceState. Its layout matches
/// Detected, Pressed and Released, so the message type cannot be told from the bytes alone.
/// </summary>
public struct InteractionSourceLost : IFlatbufferObject
{
  private Table __p;

  /// <summary>
  /// Gets a reference to the underlying <see cref="T:FlatBuffers.ByteBuffer"/>, which is used to read the buffers state.
  /// </summary>
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  /// <summary>
  /// This compiles only against a FlatBuffers runtime that defines this version marker, so a
  /// mismatched library fails at build time.
  /// </summary>
  public static void ValidateVersion() {
    FlatBufferConstants.FLATBUFFERS_1_12_0();
  }
  /// <summary>
  /// Parses the root <see cref="InteractionSourceLost"/> and returns it.
  /// </summary>
  public static InteractionSourceLost GetRootAsInteractionSourceLost(ByteBuffer _bb) { return GetRootAsInteractionSourceLost(_bb, default); }

  /// <summary>
  /// Parses the root <see cref="InteractionSourceLost"/> into the given instance and returns it.
  /// </summary>
  public static InteractionSourceLost GetRootAsInteractionSourceLost(ByteBuffer _bb, InteractionSourceLost obj) { return (obj.__assign((_bb.GetInt(_bb.Position) + _bb.Position), _bb)); }
  /// <summary>
  /// Initializes the flatbuffer table object using the buffer and offset <see cref="T:System.Int32"/>
  /// </summary>
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

  /// <summary>
  /// Assigns a existing <see cref="InteractionSourceLost"/> and flatbuffer to the pointer references.
  /// </summary>
  public InteractionSourceLost __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Current snapshot state synced from the local Unity client
  /// </summary>
  public isar.protocol.InteractionSourceState? InteractionSourceState { get { int o = __p.__offset(4); return o != 0 ? (isar.protocol.InteractionSourceState?)(new isar.protocol.InteractionSourceState()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

  /// <summary>
  /// The state must be built before this call, because nested tables cannot be created while this
  /// one is open. Passing the default offset of 0 omits the field, and InteractionSourceState then
  /// reads as null.
  /// </summary>
  public static Offset<InteractionSourceLost> CreateInteractionSourceLost(FlatBufferBuilder builder,
      Offset<isar.protocol.InteractionSourceState> interactionSourceStateOffset = default(Offset<isar.protocol.InteractionSourceState>)) {
    builder.StartTable(1);
    InteractionSourceLost.AddInteractionSourceState(builder, interactionSourceStateOffset);
    return InteractionSourceLost.EndInteractionSourceLost(builder);
  }

  public static void StartInteractionSourceLost(FlatBufferBuilder builder) { builder.StartTable(1); }
  /// <summary>
  /// Writes a reference to the state table, and an offset of 0 is treated as missing.
  /// </summary>
  public static void AddInteractionSourceState(FlatBufferBuilder builder, Offset<isar.protocol.InteractionSourceState> interactionSourceStateOffset) { builder.AddOffset(0, interactionSourceStateOffset.Value, 0); }
  public static Offset<InteractionSourceLost> EndInteractionSourceLost(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<InteractionSourceLost>(o);
  }
}

}
