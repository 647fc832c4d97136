#pragma warning disable 1591

namespace isar.protocol
{

using global::FlatBuffers;

/// <summary>
/// A table with one field that points to a separately stored InteractionSourceState table.
/// Detected, Lost, Pressed and Released share this layout, so a buffer of one type reads without
/// error as any of the others.
/// </summary>
public struct InteractionSourceDetected : IFlatbufferObject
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
  /// Parses the root <see cref="InteractionSourceDetected"/> and returns it.
  /// </summary>
  public static InteractionSourceDetected GetRootAsInteractionSourceDetected(ByteBuffer _bb) { return GetRootAsInteractionSourceDetected(_bb, default); }

  /// <summary>
  /// Parses the root <see cref="InteractionSourceDetected"/> into the given instance and returns it.
  /// </summary>
  public static InteractionSourceDetected GetRootAsInteractionSourceDetected(ByteBuffer _bb, InteractionSourceDetected obj) { return (obj.__assign((_bb.GetInt(_bb.Position) + _bb.Position), _bb)); }
  /// <summary>
  /// Initializes the flatbuffer table object using the buffer and offset <see cref="T:System.Int32"/>
  /// </summary>
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

  /// <summary>
  /// Assigns a existing <see cref="InteractionSourceDetected"/> and flatbuffer to the pointer references.
  /// </summary>
  public InteractionSourceDetected __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Current snapshot state synced from the local Unity client
  /// </summary>
  public isar.protocol.InteractionSourceState? InteractionSourceState { get { int o = __p.__offset(4); return o != 0 ? (isar.protocol.InteractionSourceState?)(new isar.protocol.InteractionSourceState()).__assign(__p.__indirect(o + __p.bb_pos), __p.bb) : null; } }

  /// <summary>
  /// Build the InteractionSourceState first, because a nested table cannot be created while this
  /// one is open. The default offset of 0 leaves the field out, and the reader then returns null.
  /// </summary>
  public static Offset<InteractionSourceDetected> CreateInteractionSourceDetected(FlatBufferBuilder builder,
      Offset<isar.protocol.InteractionSourceState> interactionSourceStateOffset = default(Offset<isar.protocol.InteractionSourceState>)) {
    builder.StartTable(1);
    InteractionSourceDetected.AddInteractionSourceState(builder, interactionSourceStateOffset);
    return InteractionSourceDetected.EndInteractionSourceDetected(builder);
  }

  public static void StartInteractionSourceDetected(FlatBufferBuilder builder) { builder.StartTable(1); }
  /// <summary>
  /// Stores an offset to the state table, not the state itself, and an offset of 0 counts as
  /// missing.
  /// </summary>
  public static void AddInteractionSourceState(FlatBufferBuilder builder, Offset<isar.protocol.InteractionSourceState> interactionSourceStateOffset) { builder.AddOffset(0, interactionSourceStateOffset.Value, 0); }
  public static Offset<InteractionSourceDetected> EndInteractionSourceDetected(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<InteractionSourceDetected>(o);
  }
}

}
