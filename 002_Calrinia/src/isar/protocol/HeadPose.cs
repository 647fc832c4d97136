#pragma warning disable 1591

namespace isar.protocol
{

using global::FlatBuffers;

/// <summary>
/// A fixed-size struct stored inline in its parent rather than as a table. It is 36 bytes of nine
/// floats, with no optional fields and no defaults.
/// </summary>
public struct HeadPose : IFlatbufferObject
{
  private Struct __p;

  /// <summary>
  /// Gets a reference to the underlying <see cref="T:FlatBuffers.ByteBuffer"/>, which is used to read the buffers state.
  /// </summary>
  public ByteBuffer ByteBuffer { get { return __p.bb; } }

  /// <summary>
  /// Initializes the flatbuffer struct object using the buffer and offset <see cref="T:System.Int32"/>
  /// </summary>
  public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
  public HeadPose __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Position of head relative to world-space origin (X, Y, Z)
  /// </summary>
  public isar.protocol.Vector3 Position { get { return (new isar.protocol.Vector3()).__assign(__p.bb_pos + 0, __p.bb); } }
  /// <summary>
  /// Vector in world-space coordinates (X, Y, Z) which describes the current forward facing direction
  /// </summary>
  public isar.protocol.Vector3 ForwardDirection { get { return (new isar.protocol.Vector3()).__assign(__p.bb_pos + 12, __p.bb); } }
  /// <summary>
  /// Vector in world-space coordinates (X, Y, Z) which describes the current up-pointing direction
  /// </summary>
  public isar.protocol.Vector3 UpDirection { get { return (new isar.protocol.Vector3()).__assign(__p.bb_pos + 24, __p.bb); } }

  public static Offset<HeadPose> CreateHeadPose(FlatBufferBuilder builder, float position_X, float position_Y, float position_Z, float forwardDirection_X, float forwardDirection_Y, float forwardDirection_Z, float upDirection_X, float upDirection_Y, float upDirection_Z) {
    // Prep(4, 36) aligns and reserves the whole struct first. Each vector is written Z, Y, X and
    // the vectors in reverse order because the builder grows downward. This puts Position at byte
    // 0, ForwardDirection at byte 12 and UpDirection at byte 24.
    builder.Prep(4, 36);
    builder.Prep(4, 12);
    builder.PutFloat(upDirection_Z);
    builder.PutFloat(upDirection_Y);
    builder.PutFloat(upDirection_X);
    builder.Prep(4, 12);
    builder.PutFloat(forwardDirection_Z);
    builder.PutFloat(forwardDirection_Y);
    builder.PutFloat(forwardDirection_X);
    builder.Prep(4, 12);
    builder.PutFloat(position_Z);
    builder.PutFloat(position_Y);
    builder.PutFloat(position_X);
    // The builder accepts this offset only when it is added to the enclosing table field straight
    // after this call, since struct data sits inline at the current builder position.
    return new Offset<HeadPose>(builder.Offset);
  }
}

}
