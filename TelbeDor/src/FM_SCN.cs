/*
 * Decodes a scans file image whose header and records are each 128-byte slots, and classifies
 * scans by their type number. HeaderFromArray and RecordFromArray each read one slot in stored
 * field order with BinaryReader, so numbers are little-endian. header, records and cur_scan_rec
 * are fields for holding decoded data; the constructor only stamps the identity and creates an
 * empty list. The ScanTypeIs helpers group related ScanTypeNumber values, and GetLabel maps a type
 * to a ten-character display label.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace TelbeDor
{
	public sealed class FM_SCN {
		/// Public TYPE defs ///////////////

		// SCN Basic Data Structures

		/// Section : Constants
		/// Details : See "The Elralin File Version Control Document"

		public const int FM_SCN_MAJOR_VER = 0;
		public const int FM_SCN_MINOR_VER = 5;

		/// <summary>
		/// HeaderFromArray reads 4 id bytes, five UInt16 counters and 114 padding bytes (4 + 10 +
		/// 114 = 128), and RecordFromArray also reads 128 bytes.
		/// </summary>
		public const int FM_SCN_SIZE = 128;		// The EXACT size of each storage structure!

		public const int FM_SCN_TYPE_L = 11;

		[StructLayout(LayoutKind.Sequential, Pack=1, Size=FM_SCN_SIZE)] 
		public struct SCAN_HEADER {
			public FM_IDENTIFICATION id;
			public UInt16 last_volume;
			public UInt16 first_free;
			public UInt16 total_scans;
			public UInt16 total_recs;
			public UInt16 last_fixed;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=114)] 
			public Byte[]	padding;  // pad to 128 byte
		}

		/// <summary>
		/// With Pack=1 the UInt16 directly follows the byte, so the struct takes 3 bytes rather
		/// than 4.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1, Size=3)] 
		public struct ScanMedia {
			public Byte media;
			public UInt16 disk_no;
		}

		[StructLayout(LayoutKind.Sequential, Pack=1, Size=FM_SCN_SIZE)] 
		public struct SCAN_RECORD {
			public UInt16 next_scan;
			public UInt32 first_region;
			public UInt16 scan_seq_no;
			public Byte last_reg_seq_no;
			public Byte num_regs;
			public Byte daily_scan_seq;
			public UInt32 scan_date;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=FM_SCN_TYPE_L)] 
			public string scan_type;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=6)] 
			public string height;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=6)] 
			public string weight;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=21)] 
			public string technologist;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=21)] 
			public string physician;
			public UInt16 lin_res;
			public UInt16 pnt_res;
			public UInt16 scn_wid;
			public ScanMedia disk;
			public Byte scan_type_no;
			public UInt16 data_no_aver;
			public UInt16 pat_seq_no;
			public UInt32 scan_time;
			public UInt32 update_date;
			public UInt32 update_time;
			public UInt16 scanning_host_rev;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=FM_SCN_TYPE_L)] 
			public string scnr_id;
			public UInt16 QuickScanStissueCompOK;				// IKIS/ Safescan Flags
			public UInt16 scan_speed;							// Speed g or og
			public UInt16 rpt_status;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=3)] 
			public Byte[]	padding;  // pad to 128 bytes
		}
		// end TYPE Defs

		// Public FM_SCN Decleration

		public SCAN_HEADER header;
		public System.Collections.Generic.List<FM_SCN.SCAN_RECORD> records;
		public SCAN_RECORD cur_scan_rec;
  
		/// <summary>
		/// With bare set, the id stays all zero; otherwise it carries SCANS_FIL with major 0, minor
		/// 5.
		/// </summary>
		public FM_SCN(bool bare = false)
		{
			header = new SCAN_HEADER();
			if (!bare) {
				header.id.file_id = (ushort)FILE_ID.SCANS_FIL;
				header.id.major_ver = FM_SCN_MAJOR_VER;
				header.id.minor_ver = FM_SCN_MINOR_VER;
			}
			records = new System.Collections.Generic.List<FM_SCN.SCAN_RECORD>();
		}

		// I/O
		public static bool ScanIsType(SCAN_RECORD rec, ScanTypeNumber scantype)
		{
			// Compares against the enum cast to byte, to match the one-byte scan_type_no field.
			return (rec.scan_type_no == (byte)scantype);
		}

		public static bool ScanTypeIsBody(ScanTypeNumber scantype)
		{
			return (
				scantype == ScanTypeNumber.Body || 
				scantype == ScanTypeNumber.DF_Body ||
				scantype == ScanTypeNumber.NDF_Body );
		}

		/// <summary>
		/// Only the AP and angulated AP types count; LateralSpine returns false.
		/// </summary>
		public static bool ScanTypeIsSpine(ScanTypeNumber scantype)
		{
			return (
				scantype == ScanTypeNumber.APSpine ||
				scantype == ScanTypeNumber.APSpine_Angulated );
		}

		/// <summary>
		/// Normals_Hip is not in the list, so it returns false.
		/// </summary>
		public static bool ScanTypeIsHip(ScanTypeNumber scantype)
		{
			return (
				scantype == ScanTypeNumber.Hip_Left || 
				scantype == ScanTypeNumber.Hip_Right );
		}

		/// <summary>
		/// Only the HA forearm variants match; the Comac, pDEXA and Discovery forearms return
		/// false.
		/// </summary>
		public static bool ScanTypeIsForearmXRHA(ScanTypeNumber scantype)
		{
			return (
				scantype == ScanTypeNumber.FA_Left_XR_HA || 
				scantype == ScanTypeNumber.FA_Right_XR_HA );
		}
		
		public static bool ScanTypeIsHeel(ScanTypeNumber scantype)
		{
			return ( scantype == ScanTypeNumber.Heel_Left || scantype == ScanTypeNumber.Heel_Right );
		}

		/// <summary>
		/// Short or null input makes a read throw, and the default header with file_id 0 is
		/// returned instead of a partial one. file_id is not compared with SCANS_FIL here.
		/// </summary>
		public static SCAN_HEADER HeaderFromArray(Byte[] bytes)
		{
			try {
				BinaryReader br = new BinaryReader(new MemoryStream(bytes));

				SCAN_HEADER head = new SCAN_HEADER();
				head.id.file_id = br.ReadUInt16();
				head.id.minor_ver = br.ReadByte();
				head.id.major_ver = br.ReadByte();
				head.last_volume = br.ReadUInt16();
				head.first_free = br.ReadUInt16();
				head.total_scans = br.ReadUInt16();
				head.total_recs = br.ReadUInt16();
				head.last_fixed = br.ReadUInt16();
				head.padding = br.ReadBytes(114);

				br.Dispose();
				return head;
			} catch (Exception)	{
				return new SCAN_HEADER();
			}
		}

		/// <summary>
		/// Reads 128 bytes: 15 bytes of numbers, then five fixed-width strings ending at 80, and
		/// further fields up to scnr_id ending at 119. Three words then reach 125, and 3 padding
		/// bytes complete the slot. Unlike the region reader, NUL fill is not removed, so a height
		/// stored as "170\0\0\0" keeps length 6. Any exception yields a default record with null
		/// strings.
		/// </summary>
		public static SCAN_RECORD RecordFromArray(Byte[] bytes)
		{
			try {
				BinaryReader br = new BinaryReader(new MemoryStream(bytes), Encoding.GetEncoding(1252));

				SCAN_RECORD rec = new SCAN_RECORD();
				rec.next_scan = br.ReadUInt16();
				rec.first_region = br.ReadUInt32();
				rec.scan_seq_no = br.ReadUInt16();
				rec.last_reg_seq_no = br.ReadByte();
				rec.num_regs = br.ReadByte();
				rec.daily_scan_seq = br.ReadByte();
				rec.scan_date = br.ReadUInt32();
				// ReadChars decodes the legacy code page 1252, one byte per stored character, to
				// keep the 128-byte layout aligned.
				rec.scan_type = new string(br.ReadChars(FM_SCN_TYPE_L));
				rec.height = new string(br.ReadChars(6));
				rec.weight = new string(br.ReadChars(6));
				rec.technologist = new string(br.ReadChars(21));
				rec.physician = new string(br.ReadChars(21));
				rec.lin_res = br.ReadUInt16();
				rec.pnt_res = br.ReadUInt16();
				rec.scn_wid = br.ReadUInt16();
				// The three media bytes are read as a byte followed by a UInt16, matching the
				// packed ScanMedia layout.
				rec.disk = new ScanMedia();
				rec.disk.media = br.ReadByte();
				rec.disk.disk_no = br.ReadUInt16();
				rec.scan_type_no = br.ReadByte();
				rec.data_no_aver = br.ReadUInt16();
				rec.pat_seq_no = br.ReadUInt16();
				rec.scan_time = br.ReadUInt32();
				rec.update_date = br.ReadUInt32();
				rec.update_time = br.ReadUInt32();
				rec.scanning_host_rev = br.ReadUInt16();
				rec.scnr_id = new string(br.ReadChars(FM_SCN_TYPE_L));
				rec.QuickScanStissueCompOK = br.ReadUInt16();
				rec.scan_speed = br.ReadUInt16();					
				rec.rpt_status = br.ReadUInt16();
				rec.padding = br.ReadBytes(3);

				br.Dispose();

				return rec;
			} catch (Exception)	{
				return new SCAN_RECORD();
			}
		}

		// for display labels
		public static string GetLabel(ScanTypeNumber scantype)
		{
			switch (scantype) {
				case ScanTypeNumber.APSpine:
					return " Spine    ";
				case ScanTypeNumber.Hip_Left:
					return " Left Hip ";
				case ScanTypeNumber.Hip_Right:
					return " Right Hip";
				case ScanTypeNumber.Body:
					return " Body     ";
				case ScanTypeNumber.Research:
				case ScanTypeNumber.Research_pDEXA:
				case ScanTypeNumber.Research_Discovery:
				case ScanTypeNumber.Research_Apollo:
					return "Research  ";
				case ScanTypeNumber.SmallSubject:
				case ScanTypeNumber.SmallSubject_pDEXA:
				case ScanTypeNumber.SmallSubject_Discovery:
					return "Sm Subject";
				case ScanTypeNumber.LateralSpine:
					return " Lat Spine";
		        case ScanTypeNumber.FA_Left_XR_Comac:
					return " L Forearm";
				case ScanTypeNumber.FA_Right_XR_Comac:
					return " R Forearm";
				case ScanTypeNumber.DF_Body:
					return " DF Body  ";
				case ScanTypeNumber.NDF_Body:
					return " NDF Body ";
				case ScanTypeNumber.FA_Left_pDEXA:
					return " LForearmP";
				case ScanTypeNumber.FA_Right_pDEXA:
					return " RForearmP";
				case ScanTypeNumber.FA_Left_XR_HA:
					return " L F Arm H";
				case ScanTypeNumber.FA_Right_XR_HA:
					return " R F Arm H";
				case ScanTypeNumber.FA_Left_Discovery:
					return " LForearmT";
				case ScanTypeNumber.FA_Right_Discovery:
					return " RForearmT";
				case ScanTypeNumber.APSpine_Angulated:
					return " S Spine  ";
				case ScanTypeNumber.Heel_Left:
					return " LeftHeel ";
				case ScanTypeNumber.Heel_Right:
					return " RightHeel";
				case ScanTypeNumber.Mandible:
					return " Mandible ";
				case ScanTypeNumber.Normals_Heel:
					return " Heel     ";
				case ScanTypeNumber.Normals_FA_HA:
					return " Forearm H";
				case ScanTypeNumber.Normals_FA_Comac:
					return " Forearm  ";
				case ScanTypeNumber.Normals_Hip:
					return " Hip      ";
				// Any type without a case, including a value outside the enum, gets ten spaces
				// rather than null.
				default: 
					return "          ";
			};
		}
	}
}
