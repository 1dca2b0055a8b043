using System;
using System.Runtime.InteropServices;

namespace Evtero.Internal.NativeBindings.FreeType
{
	/// <summary> FT_Size_Metrics; FT_Pos and FT_Fixed are C longs. </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SizeMetrics
	{
		public ushort x_ppem;
		public ushort y_ppem;
		public nint x_scale;
		public nint y_scale;
		public nint ascender;
		public nint descender;
		public nint height;
		public nint max_advance;
	}

	/// <summary> FT_SizeRec: the face, its generic client data and the metrics at the current size. </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct SizeRec
	{
		public IntPtr face;
		public IntPtr generic_data;
		public IntPtr generic_finalizer;
		public SizeMetrics metrics;
		public IntPtr @internal;
	}

	/// <summary> FT_FaceRec up to its charmap, the part the engine reads. </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct FaceRec
	{
		public nint num_faces;
		public nint face_index;
		public nint face_flags;
		public nint style_flags;
		public nint num_glyphs;
		public IntPtr family_name;
		public IntPtr style_name;
		public int num_fixed_sizes;
		public IntPtr available_sizes;
		public int num_charmaps;
		public IntPtr charmaps;
		public IntPtr generic_data;
		public IntPtr generic_finalizer;
		public nint bbox_xMin;
		public nint bbox_yMin;
		public nint bbox_xMax;
		public nint bbox_yMax;
		public ushort units_per_EM;
		public short ascender;
		public short descender;
		public short height;
		public short max_advance_width;
		public short max_advance_height;
		public short underline_position;
		public short underline_thickness;
		public IntPtr glyph;
		public IntPtr size;
		public IntPtr charmap;
	}
}
