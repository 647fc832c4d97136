#pragma warning disable 1591

namespace isar.protocol
{

using global::FlatBuffers;

/// <summary>
/// A one-field table that refers to a separately stored InteractionSourceState. It shares its
/// layout with Detected, Lost and Pressed, so a buffer of one type parses without error as any of
/// the others.
/// </summary>
public struct InteractionSourceReleased : IFlatbufferObject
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
  /// Parses the root <see cref="InteractionSourceReleased"/> and returns it.
  /// </summary>
  public static InteractionSourceReleased GetRootAsInteractionSourceReleased(ByteBuffer _bb) { return GetRootAsInteractionSourceReleased(_bb, default); }

  /// <summary>
  /// Parses the root <see cref="InteractionSourceReleased"/> into the given instance and returns it.
  /// </summary>
  public static InteractionSourceReleased GetRootAsInteractionSourceReleased(ByteBuffer _bb, InteractionSourceReleased obj) { return (obj.__assign((_bb.GetInt(_bb.Position) + _bb.Position), _bb)); }
  /// <summary>
  /// Initializes the flatbuffer table object using the buffer and offset <see cref="T:System.Int32"/>
  /// </summary>
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

  /// <summary>
  /// Assigns a existing <see cref="InteractionSourceReleased"/> and flatbuffer to the pointer references.
  /// </summary>
  public InteractionSourceReleased __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Current snapshot state synced from the local Unity client
  /// </summary>
  public isar.protocol.InteractionSourceState? InteractionSourceState { get { int o = __p.__offset(4); return o != 0 ? (isar.protocol.InteractionSourceState?)(new isar.protocol.InteractionSourceState()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

  /// <summary>
  /// The InteractionSourceState must be built before this call, because nested tables cannot be
  /// created while this one is open. The default offset of 0 omits the field, and the reader then
  /// returns null.
  /// </summary>
  public static Offset<InteractionSourceReleased> CreateInteractionSourceReleased(FlatBufferBuilder builder,
      Offset<isar.protocol.InteractionSourceState> interactionSourceStateOffset = default(Offset<isar.protocol.InteractionSourceState>)) {
    builder.StartTable(1);
    InteractionSourceReleased.AddInteractionSourceState(builder, interactionSourceStateOffset);
    return InteractionSourceReleased.EndInteractionSourceReleased(builder);
  }

  public static void StartInteractionSourceReleased(FlatBufferBuilder builder) { builder.StartTable(1); }
  /// <summary>
  /// Writes an offset to the state table rather than the state itself, and an offset of 0 is
  /// treated as missing.
  /// </summary>
  public static void AddInteractionSourceState(FlatBufferBuilder builder, Offset<isar.protocol.InteractionSourceState> interactionSourceStateOffset) { builder.AddOffset(0, interactionSourceStateOffset.Value, 0); }
  public static Offset<InteractionSourceReleased> EndInteractionSourceReleased(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<InteractionSourceReleased>(o);
  }
}

}
