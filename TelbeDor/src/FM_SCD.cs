/*
 * Describes the 256-byte header of a scan data file and decodes it from bytes. HeaderFromArray
 * reads the fields in their stored order, and the static SCD_* helpers each test one bit of the
 * decoded analysis_flags through CheckBit. The constructor only stamps the SCDFILE identity and
 * version into a fresh header; no other state is kept. SD_Point and the limit constants describe
 * scan data points, where a 4-bit type is packed into the low bits of the plastic value.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TelbeDor
{
	public class FM_SCD
	{
		public const int FM_SCD_MAJOR_VER = 0;
		public const int FM_SCD_MINOR_VER = 7;

		// This is the SCD analysis flags
		private enum AnalysisFlags : Int32
		{
			/// <summary>
			/// Each value is a bit position, not a mask: CheckBit shifts 1 left by it, so
			/// FatAdjustment = 4 tests mask 0x10.
			/// </summary>
			AlternateR = 0,		// bit 0
			STCorrection = 1,	// bit 1
			ST_QC = 2,			// bit 2
			FA_InclExcl = 3,	// bit 3
			FatAdjustment = 4,	// bit 4
		};

		/// <summary>
		/// Every member has an explicit number, so moving a line does not change any value, but
		/// renumbering a member would.
		/// </summary>
		public enum SystemType			// do not add types to the END of the list!  This is also in NSNOT
		{								// append types to the BEGINING of the list instead!
			LowIntensity2Chan	= 0,	// original low inensity 2 channel systems
			HighIntensity2Chan	= 1,	// 2000-2001 high intensity 2 channel bilateral systems
			HighIntensity3Chan	= 2,	// 2002-2003 high intensity 3 channel bilateral systems
			HighIntensity4Chan	= 3,	// 2005 - Present
			pDEXA				= 4,	// 2005 - Present
			Discovery			= 5,	// 2008 - 2018 Discovery High Speed DXA
			Apollo				= 6,	// 2014 - Present Apollo DXA
		};

		/// <summary>
		/// Each value is a distinct bit (1, 2, 4, 8, 16), so several reasons can be ORed into one
		/// UInt16, although the enum has no Flags attribute.
		/// </summary>
		public enum ScanFinishValue : UInt16
		{	// Scan finish reason value
			Normal                   = 1,
			Aborted                  = 2,
			NoCommunication          = 4,
			FatalError               = 8,
			BigDataSAResponse        = 16,
		};
		
		/// <summary>
		/// These two counts set how many t_cons floats (4) and normal_rec_num words (7)
		/// HeaderFromArray reads.
		/// </summary>
		private const int FM_SCD_CAL_MAX_T_CONS = 4;
		private const int FM_SCD_MAX_NORMS = 7;

		public const int FM_SCD_HEADER_SIZE = 256;
		public const int FM_SCD_MAX_PPL = 255;
		public const int FM_SCD_MAX_LPS = 255;

		/// <summary>
		/// 255 points per line times 255 lines gives 65025.
		/// </summary>
		public const int FM_SCD_MAX_PPS = 65025;		// PPL * LPS = Amount of datapoints

		/// <summary>
		/// The plastic value carries two things: the low 4 bits are a point type, and the rest is
		/// the plastic reading with those bits cleared.
		/// </summary>
		public class SD_Point
		{
			public Int16 metal;
			public Int16 plastic;
			public UInt16 type() 
			{
				// Example: plastic 0x1234 gives type 4; plastic -1 gives 15.
				return (UInt16)(plastic & 0xF);
			}
			public UInt16 hi_plastic()
			{
				// Example: 0x1234 gives 0x1230. For plastic -1 the Int16 is sign-extended before
				// masking and the cast keeps 16 bits, giving 0xFFF0 (65520).
				return (UInt16)(plastic & 0xFFF0);
			}
		}

		/// <summary>
		/// The layout is fixed at 256 bytes with Pack=1, but HeaderFromArray fills the fields one
		/// by one in stored order rather than by marshalling.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1, Size=FM_SCD_HEADER_SIZE)] 
		public struct SCD_HEADER {
			public FM_IDENTIFICATION id;
			public UInt16 	buf_siz;
			public UInt16 	scnr_rev;
			public UInt16 	soft_rev;
			public UInt16 	num_lin;
			public UInt16 	num_pts;
			public UInt16 	pnt_res;
			public UInt16 	lin_res;
			public UInt16 	scn_wid;
			public UInt16 	scn_spd;
			public Int16 	ini_x;
			public Int16 	ini_y;
			public Int16 	fin_x;
			public Int16 	fin_y;
			public Int16 	bas_met;
			public Int16 	bas_pla;
			public Int32 	bas_r;
			public Int16 	fat_th;
			public Int16 	nbone_th;
			public Int16 	bone_th;
			public Int32 	soft_r;
			public Int32 	bon_r;
			public Int16 	bmc_min;
			public Int16 	bmc_max;
			public Int16 	filter;
			public Int32 	r;
			public UInt32 	cal_dat;
			public UInt32 	cal_tim;
			public Int16 	bas_x;
			public Int16 	bas_y;
			public Int16 	poly;
			public UInt16 	fin_reas;
			public UInt32 	back_hi;
			public UInt32 	back_lo;
			public UInt16 	arcs;
			public UInt16 	extreme;
			public UInt32 	date;
			public UInt32 	time;
			public UInt16 	scn_typ;
			public Int16 	tbl_met;
			public Int16 	tbl_pla;
			public UInt16 	metal_detect;
			public UInt16 	buf_siz_hiword;
			public Int16	cal_err_flag;
			public UInt16	system_type;
			public Int16	cursors_moved;
			public Int16	rean_hip_done;
			public UInt16	num_fa_rgns;
			public Int16	styloid_y;
			public Int16	elbow_y;
			public Int16	fat_th_2;
			public Int16	nbone_th_2;
			public Int16	bone_th_2;
			public Int32	soft_r_2;
			public Int32	bon_r_2;
			public Int32	r_2;
			public UInt16	auto_center;
			public Int16	last_dist_ln;
			public Int16	first_prox_ln;
			public Int16	act_styloid_ln;
			public Int16	fix_met;
			public Int16	fix_pla;
			public UInt16	hip_adj;
			public UInt16	cntr_p;
			public UInt16	cntr_l;
			public Int16	wrds_dn;
			public Int16	wrds_acrs;
			public UInt16	analysis_rev;
			public Int32	analysis_dat;
			public UInt16	data_no_aver;
			public float	area_factor;
			public float	bmc_factor;
			public UInt16	pat_seq_no;
			public UInt16	scn_seq_no;
			public Int16	first_dist_ln;	
			public UInt16	ext_dat_siz;
			public UInt16	reserved;
			public UInt32	ext_dat_off_p;
			public UInt16	must_move_vert;
			public double	bmc_ave_width;
			public UInt16	ikis_enabled;
			public Int16	fa_length;
			public UInt16	no_soft_tissue;
			public Int16	analysis_flags;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=FM_SCD_CAL_MAX_T_CONS * 4)] 
			public float[] t_cons;
			public float fat_factor;
			public float lean_factor;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=FM_SCD_MAX_NORMS * 2)] 
			public UInt16[] normal_rec_num;
			public UInt16 	regional_r_analysis;
			public UInt32 	analysis_time;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=sizeof(Byte) * 2)] 
			public Byte[]	padding;  // Pad to 256 bytes, but the first two byte are part of the next int field
		}

		/// <summary>
		/// Seven 16-bit fields take 14 bytes and the padding takes 18, filling the declared 32
		/// bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1, Size=32)] 
		public struct SCD_Rline_Header {
			public UInt16 	xa;
			public UInt16 	ya;
			public UInt16 	xb;
			public UInt16 	yb;
			public UInt16 	num_pts;
			public UInt16 	pnt_res;
			public UInt16 	scn_spd;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=(16+2))] 
			public Byte[]	padding;  // pad to 32, the first two byte are part of the next float field
		}

		public SCD_HEADER header;

		/// <summary>
		/// Only id is set here; every other field is zero and the arrays stay null.
		/// </summary>
		public FM_SCD()
		{
			header = new SCD_HEADER();
			header.id.file_id = (ushort)FILE_ID.SCDFILE;
			header.id.major_ver = FM_SCD_MAJOR_VER;
			header.id.minor_ver = FM_SCD_MINOR_VER;
		}

		/// <summary>
		/// Tests bit number bit of bitmap: bitmap 0x12 gives true for bit 1 and false for bit 0.
		/// </summary>
		private static bool CheckBit(UInt32 bitmap, Int32 bit)
		{
			return ((bitmap & ((UInt32)1 << bit)) != 0);	
		}
		
		#region Analysis Flags
		public static bool SCD_AlternateR(SCD_HEADER head)
		{

			// analysis_flags is an Int16, so a negative value sign-extends in the cast. Only bits
			// 0 to 4 are ever tested, and the cast leaves them unchanged. Example: flags 0x0012
			// make SCD_STCorrection and SCD_FatAdjustment true and the other three false.
			return CheckBit((UInt32)head.analysis_flags, (Int32)AnalysisFlags.AlternateR);
		}
	
		public static bool SCD_STCorrection(SCD_HEADER head)
		{
			return CheckBit((UInt32)head.analysis_flags, (Int32)AnalysisFlags.STCorrection);
		}
		
		public static bool SCD_ST_QC(SCD_HEADER head)
		{
			return CheckBit((UInt32)head.analysis_flags, (Int32)AnalysisFlags.ST_QC);
		}

		public static bool SCD_FA_InclExcl(SCD_HEADER head)
		{
			return CheckBit((UInt32)head.analysis_flags, (Int32)AnalysisFlags.FA_InclExcl);
		}

		public static bool SCD_FatAdjustment(SCD_HEADER head) {
			return CheckBit((UInt32)head.analysis_flags, (Int32)AnalysisFlags.FatAdjustment);
		}

#endregion

		/// <summary>
		/// Reads exactly 256 bytes in stored order with BinaryReader, so values are little-endian,
		/// and the trailing comments keep a running byte offset. The file_id is returned as read
		/// and is not compared with SCDFILE. Any exception, such as null input or input shorter
		/// than 256 bytes, discards the partly filled header and returns a default one with id zero
		/// and null arrays.
		/// </summary>
		public static SCD_HEADER HeaderFromArray(byte[] bytes)
		{
			try	{
				BinaryReader br = new BinaryReader(new MemoryStream(bytes));

				SCD_HEADER head = new SCD_HEADER();
				head.id.file_id = br.ReadUInt16();								// 2
				// The minor version byte is stored before the major one.
				head.id.minor_ver = br.ReadByte();								// 1
				head.id.major_ver = br.ReadByte();								// 1
				head.buf_siz = br.ReadUInt16();									// 2
				head.scnr_rev = br.ReadUInt16();								// 2
				head.soft_rev = br.ReadUInt16();								// 2
				head.num_lin = br.ReadUInt16();									// 2
				head.num_pts = br.ReadUInt16();									// 2
				head.pnt_res = br.ReadUInt16();									// 2
				head.lin_res = br.ReadUInt16();									// 2
				head.scn_wid = br.ReadUInt16();									// 2	= 20
				head.scn_spd = br.ReadUInt16();									// 2
				head.ini_x = br.ReadInt16();									// 2
				head.ini_y = br.ReadInt16();									// 2
				head.fin_x = br.ReadInt16();									// 2
				head.fin_y = br.ReadInt16();									// 2
				head.bas_met = br.ReadInt16();									// 2
				head.bas_pla = br.ReadInt16();									// 2
				head.bas_r = br.ReadInt32();									// 4 = 38
				head.fat_th = br.ReadInt16();									// 2
				head.nbone_th = br.ReadInt16();									// 2
				head.bone_th = br.ReadInt16();									// 2
				head.soft_r = br.ReadInt32();									// 4
				head.bon_r = br.ReadInt32();									// 4
				head.bmc_min = br.ReadInt16();									// 2
				head.bmc_max = br.ReadInt16();									// 2
				head.filter = br.ReadInt16();									// 2
				head.r = br.ReadInt32();										// 4 = 62
				head.cal_dat = br.ReadUInt32();									// 4
				head.cal_tim = br.ReadUInt32();									// 4
				head.bas_x = br.ReadInt16();									// 2
				head.bas_y = br.ReadInt16();									// 2
				head.poly = br.ReadInt16();										// 2
				head.fin_reas = br.ReadUInt16();								// 2
				head.back_hi = br.ReadUInt32();									// 4
				head.back_lo = br.ReadUInt32();									// 4	= 86
				head.arcs = br.ReadUInt16();									// 2
				head.extreme = br.ReadUInt16();									// 2
				head.date = br.ReadUInt32();									// 4
				head.time = br.ReadUInt32();									// 4
				head.scn_typ = br.ReadUInt16();									// 2
				head.tbl_met = br.ReadInt16();									// 2
				head.tbl_pla = br.ReadInt16();									// 2	= 104
				head.metal_detect = br.ReadUInt16();							// 2

						// this was the 4th channel alt
						// amin value.  Don't Remove!  it is in use on the 
						// work table.
					head.buf_siz_hiword = br.ReadUInt16();						// 2 HiWord of 32-Bit buffer size

				head.cal_err_flag = br.ReadInt16();								// 2
				head.system_type = br.ReadUInt16();								// 2
				head.cursors_moved = br.ReadInt16();							// 2
				head.rean_hip_done = br.ReadInt16();							// 2
				head.num_fa_rgns = br.ReadUInt16();								// 2	= 118
				head.styloid_y = br.ReadInt16();								// 2
				head.elbow_y = br.ReadInt16();									// 2
				head.fat_th_2 = br.ReadInt16();									// 2
				head.nbone_th_2 = br.ReadInt16();								// 2
				head.bone_th_2 = br.ReadInt16();								// 2	
				head.soft_r_2 = br.ReadInt32();									// 4	= 132
				head.bon_r_2 = br.ReadInt32();									// 4	
				head.r_2 = br.ReadInt32();										// 4	= 140
				head.auto_center = br.ReadUInt16();								// 2							= 142
				head.last_dist_ln = br.ReadInt16();								// 2
				head.first_prox_ln = br.ReadInt16();							// 2
				head.act_styloid_ln = br.ReadInt16();							// 2
				head.fix_met = br.ReadInt16();									// 2
				head.fix_pla = br.ReadInt16();									// 2
				head.hip_adj = br.ReadUInt16();									// 2
				head.cntr_p = br.ReadUInt16();									// 2
				head.cntr_l = br.ReadUInt16();									// 2
				head.wrds_dn = br.ReadInt16();									// 2
				head.wrds_acrs = br.ReadInt16();								// 2		= 162
				head.analysis_rev = br.ReadUInt16();							// 2
				head.analysis_dat = br.ReadInt32();								// 4		= 168
				head.data_no_aver = br.ReadUInt16();							// 2		= 170
				head.area_factor = br.ReadSingle();								// 4
				head.bmc_factor = br.ReadSingle();								// 4		= 178
				head.pat_seq_no = br.ReadUInt16();								// 2
				head.scn_seq_no = br.ReadUInt16();								// 2
				head.first_dist_ln = br.ReadInt16();							// 2
				head.ext_dat_siz = br.ReadUInt16();								// 2
				head.reserved = br.ReadUInt16();								// 2
				head.ext_dat_off_p = br.ReadUInt32();							// 4
				head.must_move_vert = br.ReadUInt16();							// 2
				// The eight-byte double runs from offset 194, where must_move_vert ends, to 202.
				head.bmc_ave_width = br.ReadDouble();                           // 8
				head.ikis_enabled = br.ReadUInt16();                            // 2
				head.fa_length = br.ReadInt16();                                // 2
				head.no_soft_tissue = br.ReadUInt16();                          // 2
				head.analysis_flags = br.ReadInt16();                           // 2
				// The offset is 210 here. After bmc_factor at 178 come five UInt16 fields, one
				// UInt32 and must_move_vert (ending at 194), then the double (202) and four more
				// UInt16 fields. The four floats then run to 226.
				head.t_cons = new float[FM_SCD_CAL_MAX_T_CONS];                                     // (210)
				for (int i = 0; i < FM_SCD_CAL_MAX_T_CONS; i++) {
					head.t_cons[i] = br.ReadSingle();
				}
				head.fat_factor = br.ReadSingle();                              // 4
				head.lean_factor = br.ReadSingle();				                // 4 (234)
				// Seven words (14 bytes) run from 234 to 248; regional_r_analysis and
				// analysis_time then reach 254.
				head.normal_rec_num = new UInt16[FM_SCD_MAX_NORMS];					
				for (int i = 0; i < FM_SCD_MAX_NORMS; i++) {
					head.normal_rec_num[i] = br.ReadUInt16();
				}
				head.regional_r_analysis = br.ReadUInt16();						// 2
				head.analysis_time = br.ReadUInt32();							// 4
				// The last 2 bytes bring the total read to exactly 256.
				head.padding = br.ReadBytes(2);

				br.Dispose();

				return head;
			} catch (Exception)	{
				return new SCD_HEADER();
			}
		}
	}
}
