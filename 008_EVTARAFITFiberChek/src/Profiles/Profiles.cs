namespace EVTARA.FIT.FiberChek.Profiles
{
	// Use to track the native profile file format on disk
	enum ProfileFileFormat
	{
		FC2COM,
		FCProDotNet,
	}

    public enum UnitType
    {
        Dataunit,
        Percentage,
    }
}
