#pragma warning disable 1591

namespace isar.protocol
{

using global::FlatBuffers;

/// <summary>
/// A one-field table that refers to a separately stored InteractionSourceState. Its layout is
/// identical to Detected, Lost and Released, so a buffer of one type parses without error as any of
/// the others.
/// </summary>
public struct InteractionSourcePressed : IFlatbufferObject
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
  /// Parses the root <see cref="InteractionSourcePressed"/> and returns it.
  /// </summary>
  public static InteractionSourcePressed GetRootAsInteractionSourcePressed(ByteBuffer _bb) { return GetRootAsInteractionSourcePressed(_bb, default); }

  /// <summary>
  /// Parses the root <see cref="InteractionSourcePressed"/> into the given instance and returns it.
  /// </summary>
  public static InteractionSourcePressed GetRootAsInteractionSourcePressed(ByteBuffer _bb, InteractionSourcePressed obj) { return (obj.__assign((_bb.GetInt(_bb.Position) + _bb.Position), _bb)); }
  /// <summary>
  /// Initializes the flatbuffer table object using the buffer and offset <see cref="T:System.Int32"/>
  /// </summary>
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

  /// <summary>
  /// Assigns a existing <see cref="InteractionSourcePressed"/> and flatbuffer to the pointer references.
  /// </summary>
  public InteractionSourcePressed __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Current snapshot state synced from the local Unity client
  /// </summary>
  public isar.protocol.InteractionSourceState? InteractionSourceState { get { int o = __p.__offset(4); return o != 0 ? (isar.protocol.InteractionSourceState?)(new isar.protocol.InteractionSourceState()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

  /// <summary>
  /// Create the InteractionSourceState before calling this, since nested tables cannot be built
  /// while this one is open. The default offset of 0 leaves the field out, and reading then yields
  /// null.
  /// </summary>
  public static Offset<InteractionSourcePressed> CreateInteractionSourcePressed(FlatBufferBuilder builder,
      Offset<isar.protocol.InteractionSourceState> interactionSourceStateOffset = default(Offset<isar.protocol.InteractionSourceState>)) {
    builder.StartTable(1);
    InteractionSourcePressed.AddInteractionSourceState(builder, interactionSourceStateOffset);
    return InteractionSourcePressed.EndInteractionSourcePressed(builder);
  }

  public static void StartInteractionSourcePressed(FlatBufferBuilder builder) { builder.StartTable(1); }
  /// <summary>
  /// Stores an offset to the state table, not a copy of it, and an offset of 0 is treated as
  /// missing.
  /// </summary>
  public static void AddInteractionSourceState(FlatBufferBuilder builder, Offset<isar.protocol.InteractionSourceState> interactionSourceStateOffset) { builder.AddOffset(0, interactionSourceStateOffset.Value, 0); }
  public static Offset<InteractionSourcePressed> EndInteractionSourcePressed(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<InteractionSourcePressed>(o);
  }
}

}
