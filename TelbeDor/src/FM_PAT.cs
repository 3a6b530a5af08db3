using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices; // for SizeConst in MarshalAs
using System.Collections.Generic;

namespace TelbeDor
{
/// <summary>
/// FM_PAT.cs - Patient data-file support.
/// File-descriptor and Record-definition for rich patient descriptors.
/// </summary>
public sealed class FM_PAT 
{
	/// <summary>
	/// These are the fixed byte widths of the packed string fields, in the order they are read from
	/// a record.
	/// </summary>
	public enum LENGTHS
	{
		ID = 13,
		Name = 23,
		Address = 36,
		Phone = 13,
		Sex = 2,
		Ethnicity = 10,
		Height = 6,
		Weight = 6,
		ArmSpan = 8,
		Handedness = 2,
		BoneHist1 = 23,
		BoneHist2 = 36,
		Treatment1 = 26,
		Treatment2 = 36,
		Meds1 = 18,
		Meds2 = 36,
		Comments1 = 27,
		Comments2 = 36,
		Billing1 = 16,
		Billing2 = 36,
		/// <summary>
		/// StudyUID's 65 bytes also size the series UID and the other-IDs field, and Physician's 21
		/// bytes size both physician fields.
		/// </summary>
		StudyUID = 65, // multi piece
		Accession = 16,
		DICOM_ID = 65, // multi piece
		DICOM_NAME = 65, // multi piece
		DICOM_Val = 17, // multi piece
		Technologist = 21,
		Physician = 21,
		/// <summary>
		/// Declaring PADDING as 124 fills the record out to FM_PAT_SIZE, 1024 bytes.
		/// </summary>
		PADDING = 124
	}

	// *** PAT_RECORD is the packed-struct for each .DBN pat file-offset
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
        Pack = 1, Size = FM_PAT.FM_PAT_SIZE)]
	public struct PAT_RECORD
	{
        /// <summary>
        /// These 16-bit values are 1-based record numbers linking records into a name-order chain
        /// and an ID-order chain.
        /// </summary>
        public UInt16 next_name;
        public UInt16 prev_name;
        public UInt16 next_id;
        public UInt16 prev_id;

        public UInt16 first_scn;
        public UInt16 no_scans;     /* only indexed if this is patient rec subrec?? */
        public UInt16 last_scn_seq_no;
        public UInt16 pat_seq_no;   /* .DBN unique __PATIENT__ number,
                                     * (scan subrecords are indexed seperately) */
        public byte upd_count;      /* just some count, flags updates/deltas */

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.ID)]
        public string pat_id;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Name)]
        public string pat_name;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Address)]
        public string addr1;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Address)]
        public string addr2;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Address)]
        public string addr3;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Phone)]
        public string home_phone;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Sex)]
        public string sex; // 1st-byte, "M" or "F"
        /// <summary>
        /// Dates are stored as raw 32-bit values and read without any conversion.
        /// </summary>
        public UInt32 birthday;
        public UInt32 menodate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Ethnicity)]
        public string ethnicity;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Height)]
        public string height;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Weight)]
        public string weight;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.ArmSpan)]
        public string armspan;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Handedness)]
        public string handedness; // 1st byte (+p.s.) ie/ "R"

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Physician)]
        public string physician;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.BoneHist1)]
        public string bonehis1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.BoneHist2)]
        public string bonehis2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Treatment1)]
        public string treatment1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Treatment2)]
        public string treatment2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Meds1)]
        public string medications1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Meds2)]
        public string medications2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Comments1)]
        public string comments1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Comments2)]
        public string comments2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Comments2)]
        public string comments3;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Comments2)]
        public string comments4;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Billing1)]
        public string billing1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Billing2)]
        public string billing2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Technologist)]
        public string technologist;

        /// <summary>
        /// A single byte, so at most 255 distinct values.
        /// </summary>
        public byte header_no;            /* .DBN unique __SCHEADER__ number, each patient's subrec's are linked-list indexed in addition to the master .DBN scan-indexing */

        public Int16 rfa_length;          /* (v6-10) subrec rfa length in mm assoc w max (v10) */
        public Int16 rfa_recomp_length;   /* subrec rfa recomp length in mm */

        /// <summary>
        /// The type here is unsigned 16-bit, while the forearm minimum BMD fields further down are
        /// doubles.
        /// </summary>
        public UInt16 u_fa_min_bmd;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Phone)]
        public string work_phone;

        /// <summary>
        /// These doubles come straight after a 13-byte field, so they are unaligned. That only
        /// works because of Pack = 1.
        /// </summary>
        public double rfa_min_bmd;
        public double lfa_min_bmd;

        public Int16 lfa_length;          /* (v6-10) subrec lfa length in mm */
        public Int16 lfa_recomp_length;   /* subrec lfa recomp length in mm */

        // date(yyyymmdd) and time(hhmmss)
        public UInt32 update_date;        /* humanized update dates */
        public UInt32 update_time;	      /* humanized update time */

		/* DICOM fields - v9 & v10 */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.StudyUID)]
        public string study_inst_uid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Accession)]
        public string accession;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.StudyUID)]
        public string series_inst_uid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.Physician)]
        public string referring_physician;
        /* ex: international_id^Local^35324,patient's_id^MRN^48643,... */
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (int)FM_PAT.LENGTHS.StudyUID)]
        public string other_pat_ids;

        /// <summary>
        /// Changing any field width means changing this padding too, or the struct no longer fills
        /// exactly 1024 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)FM_PAT.LENGTHS.PADDING)]
        public byte[] padding;
	}
	
	
	public PAT_HEADER header;
    public List<PAT_RECORD> records;
    /// <summary>
    /// This field is not filled by anything in this file. It is kept for callers.
    /// </summary>
    public PAT_RECORD cur_pat_rec;//useful for wrapper classes, eh?

    public const int FM_PAT_MAJOR_VER = 0;
    public const int FM_PAT_MINOR_VER = 3;
    public const int FM_PAT_SIZE = 1024;		/* size of a pat record */

	// *** ALPHA_LIST is the packed-struct .DBN header subrecord of PAT_HEADER
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
        Pack = 1, Size = 27*sizeof(UInt16))]// = 54
    public struct ALPHA_LIST
    {
        /// <summary>
        /// Each slot holds the 1-based record number of the first patient whose name starts with
        /// that letter, and 0 means none.
        /// </summary>
        public UInt16 al_a;  /* alpha-index "offsets" of PAT_RECORD's;  */
        public UInt16 al_b;  /*  index-list is re-pointed on each */
        public UInt16 al_c;  /*  new patient insertion. */
        public UInt16 al_d;
        public UInt16 al_e;
        public UInt16 al_f;
        public UInt16 al_g;
        public UInt16 al_h;
        public UInt16 al_i;
        public UInt16 al_j;
        public UInt16 al_k;
        public UInt16 al_l;
        public UInt16 al_m;
        public UInt16 al_n;
        public UInt16 al_o;
        public UInt16 al_p;
        public UInt16 al_q;
        public UInt16 al_r;
        public UInt16 al_s;
        public UInt16 al_t;
        public UInt16 al_u;
        public UInt16 al_v;
        public UInt16 al_w;
        public UInt16 al_x;
        public UInt16 al_y;
        public UInt16 al_z;
        public UInt16 al_other;

    }

    // *** PAT_HEADER is the packed-struct header of each pat in .DBN
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential,
        Pack = 1, Size = FM_PAT.FM_PAT_SIZE)]
    public struct PAT_HEADER
    {
        /// <summary>
        /// Unlike the norm header, this layout uses a full 1024-byte block.
        /// </summary>
        public FM_IDENTIFICATION id;

        public UInt16 last_seq_no; /* field not filled in */
        public UInt16 total_pats; /* to be decremented upon #MD? delete? */
        public UInt16 total_recs; /* dirty values after #MD, decrement by total-#scans?*/

        public UInt16 first_free;

        public UInt16 first_id;   /* "offset" of start of linked_list for sorting by ascending ID */
        public UInt16 first_alpha;/* "offset" of start of lnk_lst for sorting by ascending NAME*/
        /// <summary>
        /// This packs between first_alpha and bsearch_name at offset 16.
        /// </summary>
        public ALPHA_LIST alpha_list; /* 27*2bytes = 54b, val of 0 means no entry at that letter */

        public UInt16 bsearch_name; /*depreciated...err-1 0xffff is unused? only en/disab set */
        public UInt16 bsearch_id; /*depreciated...err-1 0xffff is unused? only en/disab set */

        /// <summary>
        /// 1024 - (4 + 8*2 + 54) = 950 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 950)]
        public byte[] padding;

    }

	public FM_PAT()
	{
		this.header = new FM_PAT.PAT_HEADER();
		// The file id is set unconditionally, since there is no bare variant.
		header.id.file_id = (UInt16)FILE_ID.PATIENTS_FIL;
		this.header.id.major_ver = FM_PAT.FM_PAT_MAJOR_VER;
		this.header.id.minor_ver = FM_PAT.FM_PAT_MINOR_VER;
		this.records = new List<FM_PAT.PAT_RECORD>();
	}


	/// <summary>build the pat file header from its bytes</summary>
	public static PAT_HEADER HeaderFromArray(byte[] bytes)
	{
		try
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
			PAT_HEADER retheader = new PAT_HEADER();

            var readlist = new List<UInt16>();

            // A default alpha list stays all zero if the slot count check in ListToAlphaList
            // fails.
            retheader.alpha_list = new PAT_HEADER().alpha_list;
			retheader.id.file_id = reader.ReadUInt16();//	struct FM_IDENTIFICATION id;
			// As in the norm header, the minor version byte comes first.
			retheader.id.minor_ver = reader.ReadByte();
			retheader.id.major_ver = reader.ReadByte();
			retheader.last_seq_no = reader.ReadUInt16();
			retheader.total_pats = reader.ReadUInt16();
			retheader.total_recs = reader.ReadUInt16();
			retheader.first_free = reader.ReadUInt16();
			retheader.first_id = reader.ReadUInt16();
			retheader.first_alpha = reader.ReadUInt16();
			// ListToAlphaList will check for the right length
			for(int i=0; i< 27; i++)
				readlist.Add(reader.ReadUInt16());
			retheader.bsearch_name = reader.ReadUInt16();
			retheader.bsearch_id = reader.ReadUInt16();
			// The 950 bytes read here bring the header to exactly 1024.
			retheader.padding = reader.ReadBytes(FM_PAT.FM_PAT_SIZE - (4 + 8*2 + 54));
            reader.Dispose();

            // turn list into struct
            ListToAlphaList(readlist, ref retheader.alpha_list);
            
            return retheader;
		}
		catch(Exception)
		{
			// A failed read gives file_id 0 and every link set to 0.
			return(new PAT_HEADER());
		}
	}//HeaderFromArray

    /// <summary>a handy conversion from field-ordered
    /// list into the actual defined alpha list structure</summary>
    /// <param name="vals">linked-list from each indexed patient header</param>
    /// <param name="output">output list, filled in with the alpha list</param>
    private static void ListToAlphaList(List<UInt16> vals, ref ALPHA_LIST output)
    {
        // A list with the wrong count leaves the output unchanged instead of half-filled.
        if(vals.Count != 27) return;
        // Index 0 is the letter a, through index 25 for z. Index 26 is for names that do not start
        // with a letter.
        output.al_a = vals[0];
        output.al_b = vals[1];
        output.al_c = vals[2];
        output.al_d = vals[3];
        output.al_e = vals[4];
        output.al_f = vals[5];
        output.al_g = vals[6];

        output.al_h = vals[7];
        output.al_i = vals[8];
        output.al_j = vals[9];
        output.al_k = vals[10];
        output.al_l = vals[11];
        output.al_m = vals[12];
        output.al_n = vals[13];

        output.al_o = vals[14];
        output.al_p = vals[15];
        output.al_q = vals[16];
        output.al_r = vals[17];
        output.al_s = vals[18];
        output.al_t = vals[19];
        output.al_u = vals[20];

        output.al_v = vals[21];
        output.al_w = vals[22];
        output.al_x = vals[23];
        output.al_y = vals[24];
        output.al_z = vals[25];
        output.al_other = vals[26];
    }//ListToAlphaList

    /// <summary>build a pat record from its bytes</summary>
    public static PAT_RECORD RecordFromArray(byte[] bytes)
	{
		try
		{
			// The read order must match PAT_RECORD exactly. Each string is a fixed-width field
			// that keeps its trailing NULs.
			BinaryReader reader = new BinaryReader(new MemoryStream(bytes), Encoding.GetEncoding(1252));
			PAT_RECORD retrec = new PAT_RECORD();

			retrec.next_name = reader.ReadUInt16();
			retrec.prev_name = reader.ReadUInt16();
			retrec.next_id = reader.ReadUInt16();
			retrec.prev_id = reader.ReadUInt16();
			retrec.first_scn = reader.ReadUInt16();
			retrec.no_scans = reader.ReadUInt16();
			retrec.last_scn_seq_no = reader.ReadUInt16();
			retrec.pat_seq_no = reader.ReadUInt16();
			retrec.upd_count = reader.ReadByte();
            // Strings are decoded in the legacy code page 1252, one byte per character, so each
            // field takes exactly its width.
            retrec.pat_id = new string(reader.ReadChars((int)LENGTHS.ID));
			retrec.pat_name = new string(reader.ReadChars((int)LENGTHS.Name));
			retrec.addr1 = new string(reader.ReadChars((int)LENGTHS.Address));
			retrec.addr2 = new string(reader.ReadChars((int)LENGTHS.Address));
			retrec.addr3 = new string(reader.ReadChars((int)LENGTHS.Address));
			retrec.home_phone = new string(reader.ReadChars((int)LENGTHS.Phone));
			retrec.sex = new string(reader.ReadChars((int)LENGTHS.Sex));
			retrec.birthday = reader.ReadUInt32();
			retrec.menodate = reader.ReadUInt32();
			retrec.ethnicity = new string(reader.ReadChars((int)LENGTHS.Ethnicity));
			retrec.height = new string(reader.ReadChars((int)LENGTHS.Height));
			retrec.weight = new string(reader.ReadChars((int)LENGTHS.Weight));
			retrec.armspan = new string(reader.ReadChars((int)LENGTHS.ArmSpan));
			retrec.handedness = new string(reader.ReadChars((int)LENGTHS.Handedness));
			// Physician is read here, before the bone history, which is the same place it has in
			// the struct.
			retrec.physician = new string(reader.ReadChars((int)LENGTHS.Physician));
			retrec.bonehis1 = new string(reader.ReadChars((int)LENGTHS.BoneHist1));
			retrec.bonehis2 = new string(reader.ReadChars((int)LENGTHS.BoneHist2));
			retrec.treatment1 = new string(reader.ReadChars((int)LENGTHS.Treatment1));
			retrec.treatment2 = new string(reader.ReadChars((int)LENGTHS.Treatment2));
			retrec.medications1 = new string(reader.ReadChars((int)LENGTHS.Meds1));
			retrec.medications2 = new string(reader.ReadChars((int)LENGTHS.Meds2));
			retrec.comments1 = new string(reader.ReadChars((int)LENGTHS.Comments1));
			retrec.comments2 = new string(reader.ReadChars((int)LENGTHS.Comments2));
			retrec.comments3 = new string(reader.ReadChars((int)LENGTHS.Comments2));
			retrec.comments4 = new string(reader.ReadChars((int)LENGTHS.Comments2));
			retrec.billing1 = new string(reader.ReadChars((int)LENGTHS.Billing1));
			retrec.billing2 = new string(reader.ReadChars((int)LENGTHS.Billing2));
			retrec.technologist = new string(reader.ReadChars((int)LENGTHS.Technologist));
			retrec.header_no = reader.ReadByte();
			retrec.rfa_length = reader.ReadInt16();
			retrec.rfa_recomp_length = reader.ReadInt16();
			retrec.u_fa_min_bmd = reader.ReadUInt16();
			retrec.work_phone = new string(reader.ReadChars((int)LENGTHS.Phone));
			retrec.rfa_min_bmd = reader.ReadDouble();
			retrec.lfa_min_bmd = reader.ReadDouble();
			retrec.lfa_length = reader.ReadInt16();
			retrec.lfa_recomp_length = reader.ReadInt16();
			retrec.update_date = reader.ReadUInt32();
			retrec.update_time = reader.ReadUInt32();
			retrec.study_inst_uid = new string(reader.ReadChars((int)LENGTHS.StudyUID));
			retrec.accession = new string(reader.ReadChars((int)LENGTHS.Accession));
			retrec.series_inst_uid = new string(reader.ReadChars((int)LENGTHS.StudyUID));
			retrec.referring_physician = new string(reader.ReadChars((int)LENGTHS.Physician));
			// The DICOM_ID width is 65, the same as StudyUID, so the offsets agree with the
			// struct's declaration.
			retrec.other_pat_ids = new string(reader.ReadChars((int)LENGTHS.DICOM_ID));
			// The final 124 padding bytes complete the 1024-byte record.
			retrec.padding = reader.ReadBytes((int)LENGTHS.PADDING);
			reader.Dispose();
			return retrec;
		}
		catch(Exception)
		{
			// On a read error this returns a default record, and every string in it is null rather
			// than empty.
			return(new PAT_RECORD());
		}
	}//RecordFromArray


	
}// end FM_PAT
}// end namespace
