/*
 * Sequential struct that carries one channel's description to unmanaged code. It holds two 4-byte
 * ints, five fixed 256-character string buffers, five 8-byte doubles and a sample count. Field
 * order is the marshalled memory order, so reordering fields or changing their sizes changes the
 * layout.
 */
using System.Runtime.InteropServices;

namespace Evvivo.Vr24Importer
{
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
	public struct FamosDataEx
	{
		[MarshalAs(UnmanagedType.I4)]
		public int ChannelID;

		[MarshalAs(UnmanagedType.I4)]
		public int ChannelEnabled;

		/// <summary>
		/// A ByValTStr buffer of SizeConst 256 holds at most 255 characters plus the terminator,
		/// and longer strings are cut when marshalled.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string ChannelName;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string Comment;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string FileName;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string UnitX;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string UnitY;

		[MarshalAs(UnmanagedType.R8)]
		public double DeltaX;

		[MarshalAs(UnmanagedType.R8)]
		public double SlopeY;

		[MarshalAs(UnmanagedType.R8)]
		public double OffsetX;

		[MarshalAs(UnmanagedType.R8)]
		public double OffsetY;

		[MarshalAs(UnmanagedType.R8)]
		public double TriggerTime;

		[MarshalAs(UnmanagedType.I4)]
		public int SamplingCount;
	}
}
