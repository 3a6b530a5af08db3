using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices; // for SizeConst in MarshalAs
using System.Collections.Generic;

using ElralinUtil;

namespace TelbeDor
{
/// <summary>
/// FM_NORM.cs - Norm file read support.
/// File-descriptor and Record-definition for the norm control file.
/// </summary>
public sealed class FM_NORM 
{
	// *** NORM_HEADER is the packed-struct header of each norm in .DBN
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
		Pack = 1, Size = FM_NORM.FM_NORM_SIZE)]
	public struct NORM_HEADER
	{
		/// <summary>
		/// Sequential layout with Pack = 1 keeps these fields at the byte offsets of the file: a
		/// 4-byte id, five 16-bit counters from offset 4 to 13, and padding that fills the rest of
		/// the 512-byte block.
		/// </summary>
		public FM_IDENTIFICATION id; // 4 bytes

		/// <summary>
		/// These 16-bit values are 1-based record numbers into the norm records that follow the
		/// header, and 0 means none.
		/// </summary>
		public UInt16 first_free;
		/// <summary>
		/// SelectNormal starts every walk at first and treats a value of 0 as an empty table.
		/// </summary>
		public UInt16 first;
		public UInt16 last;
		/// <summary>
		/// LoadFromArray reads this many records, but stops early if fewer whole 512-byte blocks
		/// remain in the buffer.
		/// </summary>
		public UInt16 total_norms;
		public UInt16 total_recs;

        /// <summary>
        /// The padding is sized so the header fills one 512-byte norm block: 512 - 14 = 498.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 498)]
        public byte[] padding;
	}

    // *** NORM_POINT is the packed-struct data_point subrecord of NORM_RECORD
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
		Pack = 1, Size = FM_NORM.NORM_POINT_SIZE)]
	public struct NORM_POINT
	{
        /// <summary>
        /// One packed point is 9 bytes: a 1-byte age followed by two 4-byte floats, with no
        /// alignment gap between them.
        /// </summary>
        public byte age;
		public float bmd;
		public float stdev;
	}
	
	// *** RISK_BAND is the packed-struct risk_band subrecord of NORM_RECORD
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
		Pack = 1, Size = FM_NORM.RISK_BAND_SIZE)]
	public struct RISK_BAND
	{
		/// <summary>
		/// The label is a fixed 15-byte field, so a band is 15 + 4 = 19 bytes, matching
		/// RISK_BAND_SIZE.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = FM_NORM.FM_NORM_RSK_LAB_L)]
		public string label;
		public float level;
	}
	
	//
	// *** NORM_RECORD is the packed-struct for each .DBN nor file-offset
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
        Pack = 1, Size = FM_NORM.FM_NORM_SIZE)]
    public struct NORM_RECORD
	{
        /// <summary>
        /// next and prev are 1-based record numbers that link the norms in display order, and 0
        /// ends the chain.
        /// </summary>
        public UInt16 next;
        public UInt16 prev;
        /// <summary>
        /// enabled is the first field of RecordKey, so a disabled table never matches an enabled
        /// one.
        /// </summary>
        public UInt16 enabled;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
        public string scan;
        public byte scan_type_no; // 0-255, lookup in fm_demo.dbn

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
        public string region;
        public byte reg_type_no;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FM_NORM.FM_NORM_TITLE_L)]
        public string title;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 10)]
        public string race;
        public byte sex;
        public byte data_type;

        public float young_ref;

        /// <summary>
        /// This SizeConst is a byte count (16 * 9 = 144), not an element count. The manual reader
        /// does not depend on it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = FM_NORM.FM_NORM_DATA_PTS * FM_NORM.NORM_POINT_SIZE)]
        public FM_NORM.NORM_POINT[] data_point;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = FM_NORM.FM_NORM_RSK_BNDS * FM_NORM.RISK_BAND_SIZE)]
        public FM_NORM.RISK_BAND[] risk_band;

        /// <summary>
        /// RecordKey adds this value to the key only when the scan type maps to 255.
        /// </summary>
        public UInt16 post_22_hip;

        /// <summary>
        /// A value of 2 marks a YAM table. SelectNormal and GetYamValue test for exactly 2, so any
        /// other nonzero value counts as a normal table.
        /// </summary>
        public UInt16 by_t_score; //flag - true if BMD array is a t-score table, not a YAM norm

        public float discrim_value;
        public byte discrim_value_enable;

        public UInt16 pediatric; //true/false - true meaning it's a pediatric normals table

        /// <summary>
        /// The fixed part is 22 + 21 + 35 + 144 + 95 = 317 bytes, which leaves 195 bytes of padding
        /// to fill 512.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = FM_NORM.FM_NORM_SIZE - (11*2 + FM_NORM.FM_NORM_TITLE_L + 35 + FM_NORM.FM_NORM_DATA_PTS * FM_NORM.NORM_POINT_SIZE + FM_NORM.FM_NORM_RSK_BNDS * FM_NORM.RISK_BAND_SIZE))]
        public byte[] padding;
	}
	
	public NORM_HEADER header;
    public List<NORM_RECORD> records;

    public const int FM_NORM_MAJOR_VER = 0;
    public const int FM_NORM_MINOR_VER = 1;

    public const int FM_NORM_SIZE = 512;		/* size of a norm record */
    public const int FM_NORM_TITLE_L = 21;		/* title string length+1 */
    public const int FM_NORM_DATA_PTS = 16;		/* data points + 1 */
    public const int FM_NORM_RSK_BNDS = 5;		/* number of risk bands */
    public const int FM_NORM_RSK_LAB_L = 15;	/* risk band label length +1 */

	public const int NORM_POINT_SIZE = 9;
	
	// RISK_BAND_SIZE is the compile-time size of the RISK_BAND field
	private const int RISK_BAND_SIZE = FM_NORM.FM_NORM_RSK_LAB_L + 4;

	/// <summary>constructor for normalizes file</summary>
	/// <param name="bare">set to skip the file identification...used in error handling</param>
	public FM_NORM(bool bare = false)
	{
		// A bare header keeps an all-zero id, so it is never tagged as a norm file.
		this.header = new FM_NORM.NORM_HEADER();
		if(!bare)
		{
			this.header.id.file_id = (UInt16)FILE_ID.NORMALS_FIL;
			this.header.id.major_ver = FM_NORM.FM_NORM_MAJOR_VER;
			this.header.id.minor_ver = FM_NORM.FM_NORM_MINOR_VER;
		}

		this.records = new List<FM_NORM.NORM_RECORD>();
	}


	/// <summary>construct norm file object from raw bytes (ie/ from disk export)</summary>
	public FM_NORM(byte[] bytearray)
	{
		header = new NORM_HEADER();
		records = new List<NORM_RECORD>();
		// Unlike the bare constructor, this one throws instead of leaving an empty object.
		if(!(LoadFromArray(bytearray)))
		{
			throw new FileLoadException("FM_NORM.LoadFromArray() Failed");
		}
	}

	/// <summary>build a norm record from its bytes</summary>
	public static NORM_RECORD RecordFromArray(byte[] bytes)
	{
		try
		{
			// The reads below must follow the packed field order exactly, because every later
			// offset depends on the lengths read before it.
			BinaryReader reader = new BinaryReader(new MemoryStream(bytes), Encoding.GetEncoding(1252));
			NORM_RECORD retrec = new NORM_RECORD();

			retrec.next = reader.ReadUInt16();
			retrec.prev = reader.ReadUInt16();
			retrec.enabled = reader.ReadUInt16();
			// ReadChars decodes the legacy code page 1252, one byte per character, so the later
			// offsets stay in step.
			retrec.scan = new string(reader.ReadChars(11));
			retrec.scan_type_no = reader.ReadByte();		// 0-255, lookup in fm_demo.dbn
			retrec.region = new string(reader.ReadChars(11));
			retrec.reg_type_no = reader.ReadByte();
			retrec.title = new string(reader.ReadChars(FM_NORM.FM_NORM_TITLE_L));
			retrec.race = new string(reader.ReadChars(10));
			retrec.sex = reader.ReadByte();
			retrec.data_type = reader.ReadByte();
			retrec.young_ref = reader.ReadSingle();
			retrec.data_point = new NORM_POINT[FM_NORM.FM_NORM_DATA_PTS];
			for(int i=0; i<FM_NORM.FM_NORM_DATA_PTS; i++)
			{
				// The reader consumes all 16 points, including unused trailing points. In
				// GetTScoreAndZScore a zero age, bmd or stdev ends the table.
				retrec.data_point[i].age = reader.ReadByte();		/* age in years of norm point */
				retrec.data_point[i].bmd = reader.ReadSingle();	/* bone density at this point */
				retrec.data_point[i].stdev = reader.ReadSingle();	/* standard deviation of this point */
			}
			retrec.risk_band = new RISK_BAND[FM_NORM.FM_NORM_RSK_BNDS];
			for(int i=0; i<FM_NORM.FM_NORM_RSK_BNDS; i++)
			{
				retrec.risk_band[i].label = new string(reader.ReadChars(FM_NORM.FM_NORM_RSK_LAB_L));
				retrec.risk_band[i].level = reader.ReadSingle();
			}
			retrec.post_22_hip = reader.ReadUInt16();
			retrec.by_t_score = reader.ReadUInt16();		//flag - true if BMD array is a t-score table, not a YAM norm
			retrec.discrim_value = reader.ReadSingle();
			retrec.discrim_value_enable = reader.ReadByte();
			retrec.pediatric = reader.ReadUInt16();			//true/false - true meaning it's a pediatric normals table
			// The 195 bytes read here complete exactly 512 bytes, so the next record in the file
			// starts on a block boundary.
			retrec.padding = reader.ReadBytes(FM_NORM.FM_NORM_SIZE - (11*2 + FM_NORM.FM_NORM_TITLE_L + 35 + FM_NORM.FM_NORM_DATA_PTS * FM_NORM.NORM_POINT_SIZE + RISK_BAND_SIZE * FM_NORM.FM_NORM_RSK_BNDS));
			reader.Dispose();
			return retrec;
		}
		catch(Exception)
		{
			// On any read failure this returns an all-default record instead of throwing, and the
			// caller cannot tell it apart from a zero-filled block.
			return(new NORM_RECORD());
		}
	}//RecordFromArray


	/// <summary>build the norm file header from its bytes</summary>
	public static NORM_HEADER HeaderFromArray(byte[] bytes)
	{
		try
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(bytes));

			NORM_HEADER retheader = new NORM_HEADER();

			retheader.id.file_id = reader.ReadUInt16();//	struct FM_IDENTIFICATION id;
			// On disk the minor version byte comes before the major version byte.
			retheader.id.minor_ver = reader.ReadByte();
			retheader.id.major_ver = reader.ReadByte();
			retheader.first_free = reader.ReadUInt16();
			retheader.first = reader.ReadUInt16();
			retheader.last = reader.ReadUInt16();
			retheader.total_norms = reader.ReadUInt16();
			retheader.total_recs = reader.ReadUInt16();

			// 512 - 14 leaves 498 padding bytes.
			retheader.padding = reader.ReadBytes(FM_NORM.FM_NORM_SIZE - (2*7));
			reader.Dispose();
			return retheader;
		}
		catch(Exception)
		{
			// An all-default header has file_id 0, so LoadFromArray rejects it as not a norm file.
			return(new NORM_HEADER());
		}
	}

	/// <summary>load norm-file from bytes, return success or not</summary>
	public bool LoadFromArray(byte[] bytes)
	{
		try
		{
			bool retval = true;

			// init norms if loaded-into previously
			this.records = new List<NORM_RECORD>();

			BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
			NORM_HEADER file_header = new NORM_HEADER();

			// A buffer shorter than one block fails before the header is read.
			if (bytes.Length < FM_NORM.FM_NORM_SIZE) retval = false;

			// read file_header
			if(retval)
			{
				file_header = HeaderFromArray(reader.ReadBytes(FM_NORM.FM_NORM_SIZE));
				// The id check is the only validation, and the version bytes are not compared.
				if(file_header.id.file_id == (UInt16)FILE_ID.NORMALS_FIL)
				{ this.header = file_header; }
				else
				{ retval = false; }
			}

			// norms are loaded in version 9-10 from top-to-bottom data file
			// order doesn't really matter...the header first-last pointers control
			// the sort-order.

			if(retval)
			{
				// Records are stored in file order, so the index i + 1 equals the record number
				// used by the first, next and prev links.
				for(int i=0; i<this.header.total_norms; i++)
				{
					//...read into proper structure
					if(reader.BaseStream.Length - reader.BaseStream.Position < FM_NORM.FM_NORM_SIZE)
						break;
					// Each block is parsed on its own, so a damaged record becomes a default
					// record and does not abort the load.
					this.records.Add(RecordFromArray(reader.ReadBytes(FM_NORM.FM_NORM_SIZE)));
				}
			}
			reader.Dispose();
			return retval;
		}
		catch(Exception)
		{
			return false;
		}
	}//LoadFromArray
	
	/// <summary>return index-number of selected normal...
	///if YamValue is true, try and match the title field exactly,
	/// but fall back on just matching checksum portion if no exact match</summary>
	/// <param name="YamValue">return the index of the Y.A.M. value table that corresponds
	/// 	to region type acess number...if not found, return 0 index</param>
	public int SelectNormal(ref NORM_RECORD rec, bool YamValue=false)
	{
		int ret = (int)StatusValue.SUCCESS;
		// With no records or no chain head, 0 means nothing was selected and rec is left
		// unchanged.
		if((this.records.Count == 0) || this.header.first == 0)
			return ret;
		
		// The pediatric key leaves out race and title, so any pediatric table with the same scan,
		// region, type and sex matches.
		string key = RecordKey(rec, FM_MODE.MODE_PED);
		// find index of matching pediatric normal
		int recno;
		int retindex = -1;
		// The pediatric chain is searched only when the caller's record is itself marked
		// pediatric.
		if(rec.pediatric == 1)
		{
			recno = this.header.first;
			// The bound on recno guards against a link that points past the loaded records. A link
			// cycle would still loop without end.
			while((recno > 0) && (recno <= records.Count) && retindex < 0)
			{
				if(records[recno-1].pediatric == 0)
				{
					recno = records[recno-1].next;
					continue;
				}
				if((RecordKey(records[recno-1],FM_MODE.MODE_PED).Equals(key)))
				{
					retindex = recno-1;
					break;
				}
				recno = records[recno-1].next;
			}
		}
		// 
		// if no pediatric normal, return the standard YAM key normal
		if (retindex < 0)
		{
			// This fallback requires race to match exactly. Because the key also carries the
			// pediatric flag, a pediatric request can still only match a pediatric table here.
			key = RecordKey(rec, FM_MODE.MODE_EXACT);
			// find record_no of matching normal
			recno = this.header.first;
			while((recno > 0) && (recno <= records.Count) && retindex < 0)
			{
				if((RecordKey(records[recno-1],FM_MODE.MODE_EXACT).Equals(key)))
				{
					// YamValue picks a YAM table (by_t_score == 2), and otherwise any table that
					// is not a YAM table.
					if((YamValue && records[recno-1].by_t_score == 2) || 
						(!YamValue && records[recno-1].by_t_score != 2))
					{
						retindex = recno-1;
						break;
					}
				}
				recno = records[recno-1].next;
			}
		}
		/* if not null, copy into rec */
		if(retindex >= 0)
		{
			// On a match, the caller's record is replaced by the whole stored norm, which is why
			// it is passed by ref.
			rec = records[retindex];
			// The return value is the 1-based record number, so 0 stays free to mean none.
			return retindex + 1; /* index of record 1-n */
		}
		return ret; /* return err=0...no record index selected */
	}//SelectNormal
	
	/// <summary>return the T, Z, young_pct(age), and agegrp_pct scores of the supplied bmd/norm match</summary>
	/// <param name="birthdate">the patient's birthday</param>
	/// <param name="scandate">the scan-date</param>
	public static void GetTScoreAndZScore(NORM_RECORD norm, DateTime birthdate, DateTime scandate, 
		double bmd, ref double tscore, ref double zscore,
		ref double pct_young, ref double pct_age)
	{
		int idx, agegrp = -1;
		// Age is fractional years using 365.25-day years. For example, 18262 days gives 50.0.
		float scan_age = (float)((scandate - birthdate).TotalDays / 365.25); // years

		double norm_avg, norm_sd;

		double young_val = norm.young_ref;
		// The SD used for T-scores is half the stored first-point stdev. The Z-score below halves
		// its SD the same way, so the stored values behave as two standard deviations.
		double y1stdev = norm.data_point[0].stdev / 2.0;

		// find age-segment from norm table
		bool found = false;
		// The loop checks at most 15 segments, each running from point idx to point idx + 1, so
		// index 15 is the highest one reached.
		for(idx=0; !found && idx < 15; idx ++)
		{
			// This test makes the pass after a match end the loop, so the first matching segment
			// is kept.
			if(agegrp >= 0)
				found = true;
			// skip to end of norm point list
			else if(norm.data_point[idx+1].age == 0 || norm.data_point[idx+1].bmd == 0.0f || norm.data_point[idx+1].stdev == 0.0f)
				found = true;
			// or break loop if match
			else if((norm.data_point[idx].age <= scan_age && norm.data_point[idx+1].age > scan_age) || 
				(norm.data_point[idx].age > scan_age && norm.data_point[idx+1].age <= scan_age) )
				agegrp =  idx;
		}
		// no match found - zscore and pct_age not available
		if (agegrp == -1) zscore = pct_age = float.MaxValue;
		else
		{
			// age-pt match found, calc on segment
			norm_avg   = DxaMath.YValueOnLine(norm.data_point[agegrp].age, 
				norm.data_point[agegrp].bmd, 
				norm.data_point[agegrp+1].age, 
				norm.data_point[agegrp+1].bmd, 
				scan_age);
			// SD is interpolated linearly by age, the same way as the mean.
			norm_sd    = DxaMath.YValueOnLine(norm.data_point[agegrp].age, 
				norm.data_point[agegrp].stdev, 
				norm.data_point[agegrp+1].age, 
				norm.data_point[agegrp+1].stdev, 
				scan_age);

			// When no usable reference exists, float.MaxValue is the "not available" marker
			// instead of an infinite or NaN result.
			if(norm_sd == 0.0 || norm_avg > Single.MaxValue * 0.95 || norm_avg == 0.0)
			{
				zscore = float.MaxValue;
				pct_age = float.MaxValue;
			}
			else
			{
				// This uses half the interpolated SD. For example, bmd 0.8, mean 1.0 and stored SD
				// 0.2 give (0.8 - 1.0) / 0.1 = -2.0.
				zscore 	 = (bmd - norm_avg) / (norm_sd/2.0);
				pct_age = 100.0 * bmd / norm_avg;
			}
		}

		// A zero young reference or zero first-point SD also gives the MaxValue marker. pct_age
		// and zscore set earlier are left as they are.
		if(young_val == 0.0 || y1stdev == 0.0)
		{
			tscore	=float.MaxValue;
			pct_young=float.MaxValue;
		}
		else
		{
			pct_young=	100.0 * bmd / young_val;
			// For example, young_ref 1.0, stored SD 0.24 and bmd 0.88 give -0.12 / 0.12 = -1.0 and
			// pct_young 88.
			tscore	= (bmd - young_val) / y1stdev;
		}

	}//GetTScoreAndZScore

	/// <summary>return the YAM score if the norm contains YAM data, 
	/// and return not_avail(float.MaxValue) if no yam data</summary>
	/// <param name="norm">the selected norm record</param>
	/// <param name="bmd">the measured bmd</param>
	/// <param name="yamvalue">the resulting yam value</param>
	public static void GetYamValue(NORM_RECORD norm, double bmd, ref double yamvalue)
	{
		double young_val = norm.young_ref;
		// Only a YAM table (by_t_score == 2) with a nonzero young reference gives a value.
		if(young_val == 0.0 || norm.by_t_score != 2)
		{	yamvalue=float.MaxValue; return; }

		// For example, bmd 0.9 against young_ref 1.2 gives 75.0.
		yamvalue = 100.0 * bmd / young_val;
	}//GetYamValue

	/// <summary>return the unique key string of a norm record</summary>
	public static string RecordKey(NORM_RECORD rec, FM_MODE mode, bool pedflag=false)
	{
		string scanstr = "";
		ScanTypeNumber scan_type = (ScanTypeNumber)rec.scan_type_no;
		int hip_type = 0;
		// Several scan types fold onto shared codes so that variants of one scan share the same
		// norm tables.
		if(scan_type == ScanTypeNumber.APSpine_Angulated) scan_type=ScanTypeNumber.APSpine;
		else if(scan_type == ScanTypeNumber.Hip_Left || scan_type == ScanTypeNumber.Hip_Right) scan_type=ScanTypeNumber.Normals_Hip;
		else if(scan_type == ScanTypeNumber.FA_Left_XR_HA || scan_type == ScanTypeNumber.FA_Right_XR_HA) scan_type=ScanTypeNumber.Normals_FA_HA;
		else if(scan_type == ScanTypeNumber.Heel_Left || scan_type == ScanTypeNumber.Heel_Right) scan_type=ScanTypeNumber.Normals_Heel;
		else if(scan_type == ScanTypeNumber.Research || scan_type == ScanTypeNumber.SmallSubject)
		{
			scanstr = rec.scan;
			// Fixed-width strings are cut at the first NUL, one at index 0 included.
			if(scanstr.IndexOf('\0') >= 0)
			{ scanstr = scanstr.Remove(scanstr.IndexOf('\0')); }
		}
		if(scan_type == ScanTypeNumber.Normals_Hip)
		{
			hip_type = rec.post_22_hip;
		}

		string regionstr = "";
		if(rec.reg_type_no == (byte)REG_TYPE_NO.FM_REG_SPCL_REG)// using whole-body regions
		{
			regionstr = rec.region;
			if(regionstr.IndexOf('\0') >= 0)
			{ regionstr = regionstr.Remove(regionstr.IndexOf('\0')); }
		}
		//
		// race and title match criteria for selection depend on search-mode
		//
		// for expanded race-hits
		string retrace = "";
		// Race is part of the key only in EXACT and TITLE mode, and title only in TITLE mode.
		// Other modes match more widely.
		if(mode == FM_MODE.MODE_EXACT || mode == FM_MODE.MODE_TITLE)
		{
			retrace = rec.race;
		}
		if(retrace.IndexOf('\0') >= 0) 
		{ retrace = retrace.Remove(retrace.IndexOf('\0')); }
		// for expanded title match
		string rettitle = "";
		if(mode == FM_MODE.MODE_TITLE)
		{
			rettitle = rec.title;
		}
		if(rettitle.IndexOf('\0') >= 0) {rettitle = rettitle.Remove(rettitle.IndexOf('\0'));}
		//
		// pediatric criteria for rec key
		int pediatric = 0;
		// pedflag forces the pediatric field to 1 whatever the record says.
		if(pedflag)
		{
			pediatric = 1;
		}
		else if(mode == FM_MODE.MODE_PED)
		{
			pediatric = (rec.pediatric == 0) ? 0 : 1;
		}
		else if(rec.pediatric != 0)
		{
			pediatric = 1;
		}
		// Fixed widths and zero padding keep each field in its own position, so two keys are equal
		// only when every field is equal. Title is left untrimmed, so trailing blanks before its
		// first NUL still count.
		return string.Format("{0}{1:D03}{2,-10}{3:D03}{4,-10}{5:D03}{6}{7:x04}{8,-9}{9,-20}{10}",
			rec.enabled, 
			(byte)scan_type, scanstr.Trim(), rec.reg_type_no, regionstr.Trim(), rec.data_type, rec.sex, hip_type, 
			retrace.Trim(), rettitle, pediatric);
	}//RecordKey
	
	
}// end FM_NORM

}// end namespace
