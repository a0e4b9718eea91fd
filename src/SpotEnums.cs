namespace DRAVEVIO.Robotics.Processes.Spot
{
	public enum CtrlOperatingMode
	{
		Auto,
		Manual
	}

	/// <summary>
	/// Undefined is zero, the default of a new value; the progress panel registers no text for
	/// Undefined or Hold.
	/// </summary>
	public enum WeldingState
	{
		Undefined = 0,
		Moving,
		GunClosing,
		Welding,
		Completed,
		GunOpening,
		Fault,
		Hold
	}

	/// <summary>
	/// Enum used to indicate the type of weld gun in the system.
	/// </summary>
	[System.FlagsAttribute]
	public enum GunTypes
	{
		Servo = 1,
		Pneumatic = 2,
		All = 3
	}
}

public enum SpotSystemType
{
	Servo,
	Pneu,
	Combi
}
