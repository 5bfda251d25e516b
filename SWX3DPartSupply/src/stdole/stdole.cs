using System.Runtime.InteropServices;

namespace stdole
{
	/// <summary>
	/// Embedded view of the OLE picture interface (the interface id OLE documents for
	/// IPictureDisp). The host hands a preview bitmap over as this; it is only passed on to
	/// AxHost.GetPictureFromIPicture, so no member is declared.
	/// </summary>
	[ComImport]
	[Guid("7BF80981-BF32-101A-8BBB-00AA00300CAB")]
	[TypeIdentifier]
	public interface IPictureDisp
	{
	}
}
