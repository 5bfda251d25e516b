using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolidWorks.Interop.SW3DEAddinContainer
{
	/// <summary>
	/// What the add-in container calls on an add-in component: connect with the container's
	/// manager (an ISW3DEAddinManager), and disconnect. Slots bind in declaration order, as for the
	/// other container interfaces; the GUIDs in this file are this assembly's own.
	/// </summary>
	[ComImport]
	[Guid("1F3145B8-33E0-4888-B28D-CF432A30536F")]
	[TypeIdentifier]
	public interface ISW3DEAddinComponent
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		bool ConnectToAddin([In][MarshalAs(UnmanagedType.IDispatch)] object addinManager);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		bool DisconnectFromAddin();
	}

	/// <summary>
	/// The container's drag and drop handler class, seen through its one interface.
	/// </summary>
	[ComImport]
	[Guid("3C50504E-D43B-4CBB-BB3A-C2C0129DF5D0")]
	[TypeIdentifier]
	public interface SW3DEDragDropHandler : ISW3DEDragDropHandler
	{
	}

	/// <summary>
	/// The container's UI item handler class, seen through its one interface.
	/// </summary>
	[ComImport]
	[Guid("F418F130-03C4-404C-AEC8-C52FBF462D9B")]
	[TypeIdentifier]
	public interface SW3DEUiItemHandler : ISW3DEUiItemHandler
	{
	}
}
