/*
 * Parses a region file image made of fixed 48-byte slots: one header slot, then region records. A
 * record whose ComplexRegionInfo is nonzero is followed by up to two part slots, and those parts
 * are merged into it. LoadFromArray drives the work: it calls HeaderFromArray on the first slot
 * and RecordFromArray on each later one, and stores the result in header, records and cur_reg_rec,
 * which every load replaces. The nibble helpers pack and unpack the one-byte fields that carry two
 * 4-bit values. All readers use BinaryReader, so multi-byte numbers are read little-endian.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace TelbeDor
{
	public sealed class FM_REG {
		/// Public TYPE defs ///////////////

		// REG Basic Data Structures

		/// Section : Constants
		/// Details : See "The Elralin File Version Control Document"
		public const int FM_REG_MAJOR_VER = 0;
		public const int FM_REG_MINOR_VER = 4;

		/// <summary>
		/// The header and every record each take exactly this many bytes in the image.
		/// LoadFromArray advances in steps of this size, and RecordFromArray reads
		/// 4+1+11+1+8+4+4+4+1+4+4+1+1 = 48 bytes.
		/// </summary>
		public const int FM_REG_SIZE = 48;	// The EXACT size of each storage structure!

		public const int FM_REG_TYPE_L = 11;
		public const int FM_REG_POINTS = 4;
		/// <summary>
		/// Counts the lead record plus its parts, so LoadFromArray reads at most 3 - 1 = 2 extra
		/// slots after a complex record.
		/// </summary>
		private const int MaxComplexParts = 3;

		[StructLayout(LayoutKind.Sequential, Pack=1, Size=FM_REG_SIZE)] 
		public struct REG_HEADER {
			public FM_IDENTIFICATION id;
			public UInt32 	first_free;
			public UInt32 	total_regs;
			public UInt32 	total_recs;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=32)] 
			public Byte[]	padding;  // Pad to 48 bytes
		}

		[StructLayout(LayoutKind.Sequential, Pack=1, Size=FM_REG_SIZE)] 
		public struct REG_RECORD {
			public UInt32 next_reg;
			public Byte reg_seq_no;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=FM_REG_TYPE_L)] 
			public string reg_type;
			public Byte shape;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=2 * FM_REG_POINTS)] 
			public FM_REG_IPOS[] pos;
			public Single tot_bon_min;
			public Single tot_bon_area;
			public Single soft;
			public Byte reg_type_no;
			public Single lean;
			public FM_REG_FPOS frac_pos;
			public Byte ComplexRegionInfo;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=sizeof(Byte))] 
			public Byte[]	padding;  // Pad to 48 bytes
		}

		[StructLayout(LayoutKind.Sequential, Pack=1, Size=2)] 
		public struct FM_REG_IPOS {
			public Byte point;
			public Byte line;
		}

		[StructLayout(LayoutKind.Sequential, Pack=1, Size=4)] 
		public struct FM_REG_FPOS {
			public Byte LowerLeft;
			public Byte UpperLeft;
			public Byte UpperRight;
			public Byte LowerRight;
		}

		// end TYPE Defs

		// Public FM_REG Decleration

		public REG_HEADER header;
		/// <summary>
		/// Holds only the records kept by the last LoadFromArray, with the totals of matching
		/// complex parts already added into their lead record.
		/// </summary>
		public System.Collections.Generic.List<FM_REG.REG_RECORD> records;
		/// <summary>
		/// After a load this is the first kept record, or a default record when none was kept.
		/// </summary>
		public REG_RECORD cur_reg_rec;
  
		/// <summary>
		/// With bare set, the id stays all zero, including the file_id that LoadFromArray compares
		/// with REGIONS_FIL; otherwise it gets REGIONS_FIL with major 0, minor 4.
		/// </summary>
		public FM_REG(bool bare = false)
		{
			header = new REG_HEADER();
			if (!bare) {
				header.id.file_id = (ushort)FILE_ID.REGIONS_FIL;
				header.id.major_ver = FM_REG_MAJOR_VER;
				header.id.minor_ver = FM_REG_MINOR_VER;
			}
			records = new System.Collections.Generic.List<FM_REG.REG_RECORD>();
		}

        // Construct from bytes
        public FM_REG(Byte[] bytearray)
        {
            header = new REG_HEADER();
            records = new System.Collections.Generic.List<FM_REG.REG_RECORD>();
            // The bool from LoadFromArray is dropped, so callers of this constructor see a failed
            // or partial load only through header and records.
            LoadFromArray(bytearray);
        }

        // I/0
        public Byte FposToPoint(Byte fpos)
		{
			return (Byte)((fpos & 0xF0) >> 4);
		}

		public Byte FposToLine(Byte fpos)
		{
			return (Byte)(fpos & 0x0F);
		}

		public Byte PtLnToFpos(Byte point, Byte line)
		{
			return (Byte)((((point)& 0x0F) << 4) + ((line) & 0x0F));
		}

		/// <summary>
		/// ComplexRegionInfo keeps a sequence number in its high nibble and a quad number in its
		/// low nibble; LoadFromArray matches parts to their lead by the sequence number.
		/// </summary>
		public Byte GetComplexSeqNo(Byte cri)
		{
			return (Byte)((cri & 0xF0) >> 4);
		}
		
		public Byte GetComplexQuadNo(Byte cri)
		{
			return (Byte)(cri & 0x0F);
		}

		/// <summary>
		/// Replaces only the high nibble: cri 0x27 with val 5 gives 0x57, keeping quad number 7.
		/// </summary>
		public Byte MakeComplexSeqNo(Byte cri, Byte val)
		{
			return (Byte)((cri & 0x0F) | ((val & 0x0F) << 4));
		}

		/// <summary>
		/// Replaces only the low nibble: cri 0x27 with val 3 gives 0x23.
		/// </summary>
		public Byte MakeComplexQuadNo(Byte cri, Byte val)
		{
			return (Byte)((cri & 0xF0) | (val & 0x0F));
		}

		/// <summary>
		/// Reads one 48-byte slot in stored field order. Shorter input makes a read throw, and the
		/// method then returns a default record whose reg_type is null.
		/// </summary>
		public static REG_RECORD RecordFromArray(Byte[] bytes)
		{
			try	{
				BinaryReader br = new BinaryReader(new MemoryStream(bytes), Encoding.GetEncoding(1252));

				REG_RECORD rec = new REG_RECORD();
				rec.next_reg = br.ReadUInt32();
				rec.reg_seq_no = br.ReadByte();
				// ReadChars decodes the legacy code page 1252, one byte per character, to keep the
				// 48-byte layout in step.
				rec.reg_type = new string(br.ReadChars(FM_REG_TYPE_L));
				rec.shape = br.ReadByte();
				rec.pos = new FM_REG_IPOS[FM_REG_POINTS];
				for (int i=0; i<FM_REG_POINTS; i++) {
					rec.pos[i].point = br.ReadByte();
					rec.pos[i].line = br.ReadByte();
				}
				rec.tot_bon_min = br.ReadSingle();
				rec.tot_bon_area = br.ReadSingle();
				rec.soft = br.ReadSingle();
				rec.reg_type_no = br.ReadByte();
				rec.lean = br.ReadSingle();
				rec.frac_pos.LowerLeft = br.ReadByte();
				rec.frac_pos.UpperLeft = br.ReadByte();
				rec.frac_pos.UpperRight = br.ReadByte();
				rec.frac_pos.LowerRight = br.ReadByte();
				rec.ComplexRegionInfo = br.ReadByte();
				// The single trailing pad byte brings the bytes read to exactly 48.
				rec.padding = br.ReadBytes(1);

				br.Dispose();
			
				// Remove NULLs from strings
				while ((rec.reg_type.Length > 0) && (rec.reg_type.IndexOf('\0') >= 0))
				{
					rec.reg_type = rec.reg_type.Remove(rec.reg_type.IndexOf('\0'),1);
				}

				return rec;
			} catch (Exception)	{
				return new REG_RECORD();
			}
		}

		/// <summary>
		/// Reads 4 id bytes (minor_ver before major_ver), three counters and 32 padding bytes. On
		/// short input it returns the default header with file_id 0, which LoadFromArray then
		/// rejects.
		/// </summary>
		public static REG_HEADER HeaderFromArray(byte[] bytes)
		{
			try {
				BinaryReader br = new BinaryReader(new MemoryStream(bytes));

				REG_HEADER head = new REG_HEADER();
				head.id.file_id = br.ReadUInt16();
				head.id.minor_ver = br.ReadByte();
				head.id.major_ver = br.ReadByte();
				head.first_free = br.ReadUInt32();
				head.total_regs = br.ReadUInt32();
				head.total_recs = br.ReadUInt32();
				head.padding = br.ReadBytes(32);

				br.Dispose();
				return head;
			} catch (Exception)	{
				return new REG_HEADER();
			}
		}

		public bool LoadFromArray(Byte[] bytes)
		{
			try	{
				bool fine = true;
			
				// The list is replaced before any check, so even a rejected image clears records
				// from an earlier load.
				records = new System.Collections.Generic.List<FM_REG.REG_RECORD>();

				BinaryReader br = new BinaryReader(new MemoryStream(bytes));

				REG_HEADER next_header = new REG_HEADER();
				REG_RECORD next_record = new REG_RECORD();
				REG_RECORD next_sub_record = new REG_RECORD();

				if (bytes.Length < FM_REG_SIZE) {
					fine = false;
				}

				if (fine) {
					next_header = HeaderFromArray(br.ReadBytes(FM_REG_SIZE));
					// A wrong file_id keeps the previous header and skips every record, and the
					// method returns false.
					if (next_header.id.file_id == (ushort)FILE_ID.REGIONS_FIL)	{
						header = next_header;
					} else {
						fine = false;
					}
				}

				if (fine) {
					// total_regs bounds the number of lead records read. Running out of data here
					// just ends the loop and leaves the result true.
					for (UInt32 i=0; i<header.total_regs; ++i) {
						if (((br.BaseStream.Length - br.BaseStream.Position) < FM_REG_SIZE)) {
							break;
						}
						next_record = RecordFromArray(br.ReadBytes(FM_REG_SIZE));
						if (next_record.ComplexRegionInfo != 0) {
							// Each part slot is consumed whether it matches or not; only a part
							// whose sequence nibble equals the lead's has its four totals added.
							// Example: a lead 0x21 with parts 0x22 and 0x31 adds only the first
							// part, yet both slots are skipped. Parts are not counted against
							// total_regs.
							for (byte partNdx = 1; partNdx < MaxComplexParts; partNdx++) {
								// Data that ends inside a group makes the result false, but the
								// lead record is still marked Complex and may be kept.
								if (((br.BaseStream.Length - br.BaseStream.Position) < FM_REG_SIZE)) {
									fine = false;
									break;
								}
								next_sub_record = RecordFromArray(br.ReadBytes(FM_REG_SIZE));
								if (GetComplexSeqNo(next_record.ComplexRegionInfo) == GetComplexSeqNo(next_sub_record.ComplexRegionInfo)) {
									next_record.tot_bon_min += next_sub_record.tot_bon_min;
									next_record.tot_bon_area += next_sub_record.tot_bon_area;
									next_record.soft += next_sub_record.soft;
									next_record.lean += next_sub_record.lean;
								}
							}
							next_record.shape = (byte)REG_SHAPE.Complex ;
						}
						// Slots with a blank type name and type number 0 are treated as empty and
						// dropped.
						if ((next_record.reg_type.Trim().Length > 0) || (next_record.reg_type_no > 0)) {
							records.Add(next_record);
						}
					}
				}

				br.Dispose();

				// Default
				cur_reg_rec = (records.Count > 0) ? records[0] : new REG_RECORD();
			
				return fine;
			} catch (Exception)	{
				return false;
			}
		}
	}
}
