/// <summary>
/// A rip mode packs the recording reason in its high 16 bits and the mode flags (32 continuous,
/// 64 recording, 128 listen-only) in its low 16 bits.
/// </summary>
internal partial class Module1
{
	internal static uint MakeRipMode(RECORDING_REASON reason, ushort mode)
	{
		return ((uint)reason << 16) | mode;
	}

	internal static uint GetHiRipMode(uint ripMode)
	{
		return ripMode >> 16;
	}
}
