namespace SolidWorks.Interop.swconst
{
	/// <summary>
	/// The host's constants that this add-in uses, with the numbers the host's public API
	/// documents for them. Only the members read here are listed.
	/// </summary>
	public enum swDocumentTypes_e
	{
		swDocNONE = 0,
		swDocPART = 1,
		swDocASSEMBLY = 2,
		swDocDRAWING = 3,
	}

	public enum swSelectType_e
	{
		swSelEDGES = 1,
		swSelFACES = 2,
		swSelVERTICES = 3,
		swSelCOMPONENTS = 20,
	}

	public enum swOpenDocOptions_e
	{
		swOpenDocOptions_Silent = 1,
	}

	public enum swSaveAsVersion_e
	{
		swSaveAsCurrentVersion = 0,
	}

	public enum swSaveAsOptions_e
	{
		swSaveAsOptions_Silent = 1,
	}

	public enum swDestroyNotifyType_e
	{
		swDestroyNotifyDestroy = 0,
		swDestroyNotifyHidden = 1,
	}
}
