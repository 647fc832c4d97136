/*
 * Reads and writes a FlatBuffers table that carries a block of raw PCM haptic samples, its sample
 * rate and an append flag, addressed to a controller, handedness and channel.
 * GetRootAsHapticPcmVibration reads the root offset at the buffer's position, adds that position
 * and binds a Table view. Each property then reads its vtable slot or returns a fallback when the
 * slot is missing. Building goes Start, Add calls, End on one builder, or uses the single
 * CreateHapticPcmVibration call. The byte vector has to be completed first, since the builder does
 * not allow nested construction.
 */
#pragma warning disable 1591

namespace isar.protocol
{

using global::FlatBuffers;

public struct HapticPcmVibration : IFlatbufferObject
{
  /// <summary>
  /// Buffer plus table start; it stays unset until __init or __assign runs.
  /// </summary>
  private Table __p;

  /// <summary>
  /// Gets a reference to the underlying <see cref="T:FlatBuffers.ByteBuffer"/>, which is used to read the buffers state.
  /// </summary>
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() {
    FlatBufferConstants.FLATBUFFERS_1_12_0();
  }
  /// <summary>
  /// Parses the root <see cref="HapticPcmVibration"/> and returns it.
  /// </summary>
  public static HapticPcmVibration GetRootAsHapticPcmVibration(ByteBuffer _bb) { return GetRootAsHapticPcmVibration(_bb, default); }

  /// <summary>
  /// Parses the root <see cref="HapticPcmVibration"/> into the given instance and returns it.
  /// </summary>
  public static HapticPcmVibration GetRootAsHapticPcmVibration(ByteBuffer _bb, HapticPcmVibration obj) { return (obj.__assign((_bb.GetInt(_bb.Position) + _bb.Position), _bb)); }
  /// <summary>
  /// Initializes the flatbuffer table object using the buffer and offset <see cref="T:System.Int32"/>
  /// </summary>
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

  /// <summary>
  /// Assigns a existing <see cref="HapticPcmVibration"/> and flatbuffer to the pointer references.
  /// </summary>
  public HapticPcmVibration __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Controller identifier associated with the corresponding TransformNode and InteractionSource state presented to the render client
  /// </summary>
  public uint ControllerIdentifier { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public SpatialInteractionSourceHandedness Handedness { get { int o = __p.__offset(6); return o != 0 ? (SpatialInteractionSourceHandedness)__p.bb.GetInt(o + __p.bb_pos) : SpatialInteractionSourceHandedness.Unspecified; } }
  public HapticChannel Channel { get { int o = __p.__offset(8); return o != 0 ? (HapticChannel)__p.bb.GetUint(o + __p.bb_pos) : HapticChannel.Body; } }
  /// <summary>
  /// Stored apart from the byte vector; writers set it independently, so it need not match
  /// BufferLength.
  /// </summary>
  public uint BufferSize { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  /// <summary>
  /// Byte j is read at the vector's data start plus j, with no check against BufferLength; an
  /// absent vector yields 0.
  /// </summary>
  public byte Buffer(int j) { int o = __p.__offset(12); return o != 0 ? __p.bb.Get(__p.__vector(o) + j * 1) : (byte)0; }
  public int BufferLength { get { int o = __p.__offset(12); return o != 0 ? __p.__vector_len(o) : 0; } }
  public System.ArraySegment<byte>? GetBufferBytes() { return __p.__vector_as_arraysegment(12); }
  public byte[] GetBufferArray() { return __p.__vector_as_array<byte>(12); }
  /// <summary>
  /// Slot 5, at vtable offset 14; a missing field reads as 0.0.
  /// </summary>
  public float SampleRate { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetFloat(o + __p.bb_pos) : (float)0.0f; } }
  /// <summary>
  /// The flag is stored as a single byte, so any nonzero byte reads as true and an absent field
  /// reads as false.
  /// </summary>
  public bool Append { get { int o = __p.__offset(16); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : (bool)false; } }

  public static Offset<HapticPcmVibration> CreateHapticPcmVibration(FlatBufferBuilder builder,
      uint controllerIdentifier = 0,
      SpatialInteractionSourceHandedness handedness = SpatialInteractionSourceHandedness.Unspecified,
      HapticChannel channel = HapticChannel.Body,
      uint bufferSize = 0,
      VectorOffset bufferOffset = default(VectorOffset),
      float sampleRate = 0.0f,
      bool append = false) {
    // Seven slots are reserved; the 4-byte values go in first and the one-byte bool last, so the
    // bool does not force padding between wider fields.
    builder.StartTable(7);
    HapticPcmVibration.AddSampleRate(builder, sampleRate);
    HapticPcmVibration.AddBuffer(builder, bufferOffset);
    HapticPcmVibration.AddBufferSize(builder, bufferSize);
    HapticPcmVibration.AddChannel(builder, channel);
    HapticPcmVibration.AddHandedness(builder, handedness);
    HapticPcmVibration.AddControllerIdentifier(builder, controllerIdentifier);
    HapticPcmVibration.AddAppend(builder, append);
    return HapticPcmVibration.EndHapticPcmVibration(builder);
  }

  public static void StartHapticPcmVibration(FlatBufferBuilder builder) { builder.StartTable(7); }
  public static void AddControllerIdentifier(FlatBufferBuilder builder, uint controllerIdentifier) { builder.AddUint(0, controllerIdentifier, 0); }
  public static void AddHandedness(FlatBufferBuilder builder, SpatialInteractionSourceHandedness handedness) { builder.AddInt(1, (int)handedness, 0); }
  public static void AddChannel(FlatBufferBuilder builder, HapticChannel channel) { builder.AddUint(2, (uint)channel, 0); }
  public static void AddBufferSize(FlatBufferBuilder builder, uint bufferSize) { builder.AddUint(3, bufferSize, 0); }
  public static void AddBuffer(FlatBufferBuilder builder, VectorOffset bufferOffset) { builder.AddOffset(4, bufferOffset.Value, 0); }
  /// <summary>
  /// Bytes are added from last to first because the builder writes backward; element size and
  /// alignment are both 1.
  /// </summary>
  public static VectorOffset CreateBufferVector(FlatBufferBuilder builder, byte[] data) { builder.StartVector(1, data.Length, 1); for (int i = data.Length - 1; i >= 0; i--) builder.AddByte(data[i]); return builder.EndVector(); }
  /// <summary>
  /// Adds the whole array in a single call rather than per byte.
  /// </summary>
  public static VectorOffset CreateBufferVectorBlock(FlatBufferBuilder builder, byte[] data) { builder.StartVector(1, data.Length, 1); builder.Add(data); return builder.EndVector(); }
  /// <summary>
  /// The caller must then add numElems bytes last to first and call EndVector before starting the
  /// table.
  /// </summary>
  public static void StartBufferVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(1, numElems, 1); }
  /// <summary>
  /// A rate of 0.0 equals the default, so it is left out of the buffer and reads back as 0.0.
  /// </summary>
  public static void AddSampleRate(FlatBufferBuilder builder, float sampleRate) { builder.AddFloat(5, sampleRate, 0.0); }
  /// <summary>
  /// False matches the default and is therefore not written.
  /// </summary>
  public static void AddAppend(FlatBufferBuilder builder, bool append) { builder.AddBool(6, append, false); }
  public static Offset<HapticPcmVibration> EndHapticPcmVibration(FlatBufferBuilder builder) {
    // Closes the table opened by StartTable and wraps its position as a typed offset.
    int o = builder.EndTable();
    return new Offset<HapticPcmVibration>(o);
  }
}

}
