/*
 * Reads and writes a FlatBuffers table that describes a haptic vibration shaped by an amplitude
 * envelope for one controller, handedness and channel. A reader binds the struct to a received
 * buffer through GetRootAsHapticAmplitudeEnvelopeVibration. Each property then looks up its own
 * vtable slot and returns a fallback when that slot is absent. A writer either calls
 * CreateHapticAmplitudeEnvelopeVibration once or calls Start, the Add methods and End on one
 * builder in that order. The amplitudes vector must be finished before the table is started,
 * because a FlatBuffers builder cannot build a vector while a table is open.
 */
#pragma warning disable 1591

namespace isar.protocol
{

using global::FlatBuffers;

public struct HapticAmplitudeEnvelopeVibration : IFlatbufferObject
{
  /// <summary>
  /// Holds the buffer and the table's start position; every accessor reads through it, so a default
  /// struct is usable only after __init or __assign.
  /// </summary>
  private Table __p;

  /// <summary>
  /// Gets a reference to the underlying <see cref="T:FlatBuffers.ByteBuffer"/>, which is used to read the buffers state.
  /// </summary>
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  /// <summary>
  /// Calling this fails to compile if the referenced FlatBuffers library lacks the matching
  /// constant method.
  /// </summary>
  public static void ValidateVersion() {
    FlatBufferConstants.FLATBUFFERS_1_12_0();
  }
  /// <summary>
  /// Parses the root <see cref="HapticAmplitudeEnvelopeVibration"/> and returns it.
  /// </summary>
  public static HapticAmplitudeEnvelopeVibration GetRootAsHapticAmplitudeEnvelopeVibration(ByteBuffer _bb) { return GetRootAsHapticAmplitudeEnvelopeVibration(_bb, default); }

  /// <summary>
  /// Parses the root <see cref="HapticAmplitudeEnvelopeVibration"/> into the given instance and returns it.
  /// </summary>
  public static HapticAmplitudeEnvelopeVibration GetRootAsHapticAmplitudeEnvelopeVibration(ByteBuffer _bb, HapticAmplitudeEnvelopeVibration obj) { return (obj.__assign((_bb.GetInt(_bb.Position) + _bb.Position), _bb)); }
  /// <summary>
  /// Initializes the flatbuffer table object using the buffer and offset <see cref="T:System.Int32"/>
  /// </summary>
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }

  /// <summary>
  /// Assigns a existing <see cref="HapticAmplitudeEnvelopeVibration"/> and flatbuffer to the pointer references.
  /// </summary>
  public HapticAmplitudeEnvelopeVibration __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Controller identifier associated with the corresponding TransformNode and InteractionSource state presented to the render client
  /// </summary>
  public uint ControllerIdentifier { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  /// <summary>
  /// Vtable offsets grow by two per field slot: slot 0 is at 4, so handedness (slot 1) is at 6 and
  /// amplitudes (slot 5) at 14. An offset of 0 means the field was never written, so the fallback
  /// is returned.
  /// </summary>
  public SpatialInteractionSourceHandedness Handedness { get { int o = __p.__offset(6); return o != 0 ? (SpatialInteractionSourceHandedness)__p.bb.GetInt(o + __p.bb_pos) : SpatialInteractionSourceHandedness.Unspecified; } }
  public HapticChannel Channel { get { int o = __p.__offset(8); return o != 0 ? (HapticChannel)__p.bb.GetUint(o + __p.bb_pos) : HapticChannel.Body; } }
  public long Duration { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
  /// <summary>
  /// This count is a separate stored field written independently of the vector, and nothing here
  /// makes it equal AmplitudesLength.
  /// </summary>
  public uint AmplitudeCount { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  /// <summary>
  /// Element j is read 4 × j bytes past the vector's data start, so j = 2 reads 8 bytes in; j is
  /// not checked against AmplitudesLength, and an absent vector yields 0.
  /// </summary>
  public float Amplitudes(int j) { int o = __p.__offset(14); return o != 0 ? __p.bb.GetFloat(__p.__vector(o) + j * 4) : (float)0; }
  public int AmplitudesLength { get { int o = __p.__offset(14); return o != 0 ? __p.__vector_len(o) : 0; } }
  public System.ArraySegment<byte>? GetAmplitudesBytes() { return __p.__vector_as_arraysegment(14); }
  public float[] GetAmplitudesArray() { return __p.__vector_as_array<float>(14); }

  public static Offset<HapticAmplitudeEnvelopeVibration> CreateHapticAmplitudeEnvelopeVibration(FlatBufferBuilder builder,
      uint controllerIdentifier = 0,
      SpatialInteractionSourceHandedness handedness = SpatialInteractionSourceHandedness.Unspecified,
      HapticChannel channel = HapticChannel.Body,
      long duration = 0,
      uint amplitudeCount = 0,
      VectorOffset amplitudesOffset = default(VectorOffset)) {
    // Reserves six slots and adds the 8-byte duration first and the 4-byte values after it, which
    // reduces alignment padding. Each Add passes 0 as its default, so a value equal to 0 is left
    // out and later reads back as the getter's fallback.
    builder.StartTable(6);
    HapticAmplitudeEnvelopeVibration.AddDuration(builder, duration);
    HapticAmplitudeEnvelopeVibration.AddAmplitudes(builder, amplitudesOffset);
    HapticAmplitudeEnvelopeVibration.AddAmplitudeCount(builder, amplitudeCount);
    HapticAmplitudeEnvelopeVibration.AddChannel(builder, channel);
    HapticAmplitudeEnvelopeVibration.AddHandedness(builder, handedness);
    HapticAmplitudeEnvelopeVibration.AddControllerIdentifier(builder, controllerIdentifier);
    // The returned offset is what a parent table or the builder's Finish call needs in order to
    // reference this table.
    return HapticAmplitudeEnvelopeVibration.EndHapticAmplitudeEnvelopeVibration(builder);
  }

  public static void StartHapticAmplitudeEnvelopeVibration(FlatBufferBuilder builder) { builder.StartTable(6); }
  public static void AddControllerIdentifier(FlatBufferBuilder builder, uint controllerIdentifier) { builder.AddUint(0, controllerIdentifier, 0); }
  public static void AddHandedness(FlatBufferBuilder builder, SpatialInteractionSourceHandedness handedness) { builder.AddInt(1, (int)handedness, 0); }
  public static void AddChannel(FlatBufferBuilder builder, HapticChannel channel) { builder.AddUint(2, (uint)channel, 0); }
  public static void AddDuration(FlatBufferBuilder builder, long duration) { builder.AddLong(3, duration, 0); }
  public static void AddAmplitudeCount(FlatBufferBuilder builder, uint amplitudeCount) { builder.AddUint(4, amplitudeCount, 0); }
  public static void AddAmplitudes(FlatBufferBuilder builder, VectorOffset amplitudesOffset) { builder.AddOffset(5, amplitudesOffset.Value, 0); }
  /// <summary>
  /// The builder fills its buffer from the back, so elements are added from last to first to end up
  /// in index order; the arguments are element size 4, the count and alignment 4.
  /// </summary>
  public static VectorOffset CreateAmplitudesVector(FlatBufferBuilder builder, float[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddFloat(data[i]); return builder.EndVector(); }
  /// <summary>
  /// Writes the whole array with one Add call instead of element by element.
  /// </summary>
  public static VectorOffset CreateAmplitudesVectorBlock(FlatBufferBuilder builder, float[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  /// <summary>
  /// After this, the caller adds numElems floats last to first and then calls EndVector.
  /// </summary>
  public static void StartAmplitudesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<HapticAmplitudeEnvelopeVibration> EndHapticAmplitudeEnvelopeVibration(FlatBufferBuilder builder) {
    // EndTable writes the vtable for the fields added since StartTable and returns the table's
    // position.
    int o = builder.EndTable();
    return new Offset<HapticAmplitudeEnvelopeVibration>(o);
  }
}

}
