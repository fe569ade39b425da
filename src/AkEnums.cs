/// <summary>
/// Integer-backed enums for audio settings, each value pinned explicitly so the numbers stay fixed
/// wherever they pass as plain ints; most count up from zero, while the metering, plugin and error
/// codes use bit patterns.
/// </summary>
public enum AkGroupType : int
{
	AkGroupType_Switch = 0,
	AkGroupType_State = 1,
}

public enum AkMeteringFlags : int
{
	AK_NoMetering = 0,
	/// <summary>
	/// Metering values are distinct powers of two (1, 2, 4, 16), so several can be OR-ed together,
	/// e.g. Peak | RMS = 5; AK_NoMetering, 0, means none set.
	/// </summary>
	AK_EnableBusMeter_Peak = 1,
	AK_EnableBusMeter_TruePeak = 2,
	AK_EnableBusMeter_RMS = 4,
	AK_EnableBusMeter_KPower = 16,
}

public enum AkNodeType : int
{
	AkNodeType_Default = 0,
	AkNodeType_Bus = 1,
}

public enum AkPannerType : int
{
	Ak2D = 0,
	Ak3D = 1,
}

public enum AkPanningRule : int
{
	AkPanningRule_Speakers = 0,
	AkPanningRule_Headphones = 1,
}

public enum AkPluginType : int
{
	AkPluginTypeNone = 0,
	AkPluginTypeCodec = 1,
	AkPluginTypeSource = 2,
	AkPluginTypeEffect = 3,
	AkPluginTypeMotionDevice = 4,
	AkPluginTypeMotionSource = 5,
	AkPluginTypeMixer = 6,
	AkPluginTypeSink = 7,
	/// <summary>
	/// 15 is binary 1111, so masking with it keeps the low four bits, a range of 0 to 15 that holds
	/// every plugin type above.
	/// </summary>
	AkPluginTypeMask = 15,
}

public enum AkPositionSourceType : int
{
	AkUserDef = 0,
	AkGameDef = 1,
}

public enum AkSourceChannelOrdering : int
{
	SourceChannelOrdering_Standard = 0,
	SourceChannelOrdering_Film = 1,
	SourceChannelOrdering_FuMa = 2,
}

public enum DynamicSequenceType : int
{
	DynamicSequenceType_SampleAccurate = 0,
	DynamicSequenceType_NormalTransition = 1,
}

public enum ErrorLevel : int
{
	ErrorLevel_Message = 1,
	ErrorLevel_Error = 2,
	/// <summary>
	/// 3 is Message (1) OR Error (2), so All covers both bits; no member here is 0.
	/// </summary>
	ErrorLevel_All = 3,
}

public enum MultiPositionType : int
{
	MultiPositionType_SingleSource = 0,
	MultiPositionType_MultiSources = 1,
	MultiPositionType_MultiDirections = 2,
}

public enum MultiPositionTypeLabel : int
{
	Simple_Mode = 0,
	Large_Mode = 1,
	MultiPosition_Mode = 2,
}

public enum PreparationType : int
{
	Preparation_Load = 0,
	Preparation_Unload = 1,
	Preparation_LoadAndDecode = 2,
}
