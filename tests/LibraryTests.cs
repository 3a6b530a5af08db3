/*
 * Checks the readers of fixed-layout binary files for norms, patients, scans, regions, scan data
 * and setup. Most tests build their input with the helpers from Tests.Bytes, writing fields at
 * known offsets, then pass the bytes to a parser or loader and compare what comes back, so each
 * offset and size here pins down part of the expected layout. The norm tests share the three-table
 * file from LoadNorms and go from loading to table selection, keys and score math. Only the setup
 * tests touch disk, each through a fresh folder.
 */
using System;
using System.IO;
using TelbeDor;
using Xunit;
using static Tests.Bytes;

namespace Tests
{
    public class NormTests
    {
        // Three tables with one key: a normal table, a YAM table and a pediatric table
        static FM_NORM LoadNorms()
        {
            // Each triple starts with an age and adds two values for that age; the ages 20, 40 and
            // 60 form the curve that the score tests interpolate on.
            float[] points = { 20, 1.0f, 0.2f, 40, 0.8f, 0.2f, 60, 0.7f, 0.2f };
            byte[] first = Norm(2, 1, 1, "White", 2, 0, 0, 1.0f, points);
            // a title in the legacy code page, two bytes that UTF-8 would read as one character
            Put(first, 30, (byte)0xC3);
            // SelectNormal's test expects these back as two separate characters, so the title is
            // decoded one byte per character.
            Put(first, 31, (byte)0xA9);
            // The header claims three records and three follow, in the order SelectNormal's
            // results count them: the plain table, the YAM table and the pediatric table.
            return new FM_NORM(Join(NormHeader((ushort)FILE_ID.NORMALS_FIL, 3), first,
                Norm(3, 1, 1, "White", 2, 2, 0, 1.2f, points),
                Norm(0, 1, 1, "White", 2, 0, 1, 0.9f, points)));
        }

        /// <summary>
        /// Builds the search record that SelectNormal takes by ref, matching the tables from
        /// LoadNorms on everything except race and the pediatric flag, which vary between queries.
        /// </summary>
        static FM_NORM.NORM_RECORD Query(string race, ushort pediatric)
        {
            return new FM_NORM.NORM_RECORD { enabled = 1, scan_type_no = 1, reg_type_no = 1,
                race = race, sex = 2, data_type = (byte)NORM_DATA_TYPE.NORM_BMD, pediatric = pediatric };
        }

        [Fact]
        public void SelectNormalPicksTheTableThatMatches()
        {
            FM_NORM norms = LoadNorms();
            Assert.Equal(3, norms.records.Count);
            FM_NORM.NORM_RECORD rec = Query("White", 0);
            // The result is the one-based position of the matching table, and a match fills rec
            // with that table's fields, here the young reference of 1.0 and the title bytes.
            Assert.Equal(1, norms.SelectNormal(ref rec));
            Assert.Equal(1.0f, rec.young_ref);
            Assert.Equal("\u00C3\u00A9", rec.title.TrimEnd('\0'));
            rec = Query("White", 0);
            // With true, the same query lands on the second table, the YAM one, instead of the
            // plain one.
            Assert.Equal(2, norms.SelectNormal(ref rec, true));
            // a pediatric request leaves race out of its key
            rec = Query("Black", 1);
            Assert.Equal(3, norms.SelectNormal(ref rec));
            // A non-pediatric request keeps race in the key, so Black finds nothing: the result is
            // 0 and rec keeps the race it was given.
            rec = Query("Black", 0);
            Assert.Equal(0, norms.SelectNormal(ref rec));
            Assert.Equal("Black", rec.race);
        }

        [Fact]
        public void LoadRefusesAWrongOrShortFileAndStopsAtTheLastWholeRecord()
        {
            // The header names the patients file, so the constructor throws instead of returning
            // an empty list.
            byte[] wrongId = Join(NormHeader((ushort)FILE_ID.PATIENTS_FIL, 1), Norm(0, 1, 1, "White", 2, 0, 0, 1, 20, 1, 1));
            Assert.Throws<FileLoadException>(() => new FM_NORM(wrongId));
            Assert.Throws<FileLoadException>(() => new FM_NORM(new byte[100]));
            // The header promises two records but only one follows; loading keeps the whole record
            // and stops without throwing.
            byte[] oneOfTwo = Join(NormHeader((ushort)FILE_ID.NORMALS_FIL, 2), Norm(0, 1, 1, "White", 2, 0, 0, 1, 20, 1, 1));
            Assert.Single(new FM_NORM(oneOfTwo).records);
        }

        [Fact]
        public void TScoreAndZScoreOnAnAgeSegment()
        {
            FM_NORM.NORM_RECORD norm = LoadNorms().records[0];
            DateTime birth = new DateTime(1990, 1, 1);
            double t = 0, z = 0, young = 0, age = 0;
            // Age 30 lies halfway between the points for 20 and 40, so the age-matched mean is
            // 0.9; BMD 0.8 is 80 percent of the young reference 1.0 and 0.8 / 0.9 = 88.889 percent
            // of the age-matched value.
            FM_NORM.GetTScoreAndZScore(norm, birth, birth.AddDays(30 * 365.25), 0.8, ref t, ref z, ref young, ref age);
            Assert.Equal(-2.0, t, 3);
            Assert.Equal(-1.0, z, 3);
            Assert.Equal(80.0, young, 3);
            Assert.Equal(88.889, age, 3);
        }

        [Fact]
        public void ScoresAreNotAvailableWithoutASegmentOrAReference()
        {
            FM_NORM.NORM_RECORD norm = LoadNorms().records[0];
            DateTime birth = new DateTime(1990, 1, 1);
            double t = 0, z = 0, young = 0, age = 0;
            // Age 10 falls before the first point at 20, so there is no segment to interpolate: Z
            // and the age-matched percent come back as float.MaxValue, the not-available marker,
            // while T needs only the young reference and is still computed.
            FM_NORM.GetTScoreAndZScore(norm, birth, birth.AddDays(10 * 365.25), 0.8, ref t, ref z, ref young, ref age);
            Assert.Equal(float.MaxValue, z);
            Assert.Equal(float.MaxValue, age);
            Assert.Equal(-2.0, t, 3);

            // This table has a young reference of 0, so T and the young percent are not available,
            // but its segment from 20 to 40 still gives Z at age 30.
            FM_NORM.NORM_RECORD noYoung = FM_NORM.RecordFromArray(Norm(0, 1, 1, "White", 2, 0, 0, 0, 20, 1, 0.2f, 40, 0.8f, 0.2f));
            FM_NORM.GetTScoreAndZScore(noYoung, birth, birth.AddDays(30 * 365.25), 0.8, ref t, ref z, ref young, ref age);
            Assert.Equal(float.MaxValue, t);
            Assert.Equal(float.MaxValue, young);
            Assert.Equal(-1.0, z, 3);
        }

        [Fact]
        public void YamValueOnlyFromAYamTable()
        {
            FM_NORM norms = LoadNorms();
            double yam = 0;
            // The second table has a young reference of 1.2, so 0.9 / 1.2 gives 75.
            FM_NORM.GetYamValue(norms.records[1], 0.9, ref yam);
            Assert.Equal(75.0, yam, 3);
            // The plain first table is not a YAM table, so yam is overwritten with float.MaxValue
            // instead of keeping 75.
            FM_NORM.GetYamValue(norms.records[0], 0.9, ref yam);
            Assert.Equal(float.MaxValue, yam);
        }

        [Fact]
        public void RecordKeyFoldsScanTypesAndKeepsRaceOnlyWhenExact()
        {
            FM_NORM.NORM_RECORD series = Query("White", 0);
            // Scan type 22 gives the same exact key as scan type 1, so the key folds these scan
            // types together.
            series.scan_type_no = 22;
            Assert.Equal(FM_NORM.RecordKey(Query("White", 0), FM_MODE.MODE_EXACT), FM_NORM.RecordKey(series, FM_MODE.MODE_EXACT));
            Assert.NotEqual(FM_NORM.RecordKey(Query("White", 0), FM_MODE.MODE_EXACT), FM_NORM.RecordKey(Query("Black", 0), FM_MODE.MODE_EXACT));
            // In pediatric mode race drops out of the key, while the extra true argument on the
            // next line still changes it.
            Assert.Equal(FM_NORM.RecordKey(Query("White", 0), FM_MODE.MODE_PED), FM_NORM.RecordKey(Query("Black", 0), FM_MODE.MODE_PED));
            Assert.NotEqual(FM_NORM.RecordKey(Query("White", 0), FM_MODE.MODE_PED), FM_NORM.RecordKey(Query("White", 0), FM_MODE.MODE_PED, true));
        }
    }

    public class PatientScanTests
    {
        [Fact]
        public void PatientHeaderAndRecord()
        {
            // Block makes a block of the given size with the file id at offset 0; total_pats sits
            // at offset 6 and the two alphabet counts at 16 and 68.
            byte[] head = Block(FM_PAT.FM_PAT_SIZE, (ushort)FILE_ID.PATIENTS_FIL);
            Put(head, 6, (ushort)2);
            Put(head, 16, (ushort)1);
            Put(head, 68, (ushort)2);
            FM_PAT.PAT_HEADER header = FM_PAT.HeaderFromArray(head);
            Assert.Equal(2, header.total_pats);
            Assert.Equal(1, header.alpha_list.al_a);
            Assert.Equal(2, header.alpha_list.al_other);

            byte[] block = Block(FM_PAT.FM_PAT_SIZE);
            // Offsets come from the record type by field name, so these writes follow the struct
            // layout.
            Put(block, Off<FM_PAT.PAT_RECORD>("pat_name"), "SMITH^ANN");
            // The two bytes after the nine-character name come back as two characters, so names
            // are read one byte per character.
            Put(block, Off<FM_PAT.PAT_RECORD>("pat_name") + 9, (byte)0xC3);
            Put(block, Off<FM_PAT.PAT_RECORD>("pat_name") + 10, (byte)0xA9);
            Put(block, Off<FM_PAT.PAT_RECORD>("birthday"), 19500102u);
            Put(block, Off<FM_PAT.PAT_RECORD>("physician"), "DR WHO");
            Put(block, Off<FM_PAT.PAT_RECORD>("lfa_min_bmd"), 0.75);
            Put(block, Off<FM_PAT.PAT_RECORD>("other_pat_ids"), "ID^MRN^48643");
            FM_PAT.PAT_RECORD rec = FM_PAT.RecordFromArray(block);
            Assert.Equal("SMITH^ANN\u00C3\u00A9", rec.pat_name.TrimEnd('\0'));
            Assert.Equal(19500102u, rec.birthday);
            Assert.Equal("DR WHO", rec.physician.TrimEnd('\0'));
            Assert.Equal(0.75, rec.lfa_min_bmd);
            Assert.Equal("ID^MRN^48643", rec.other_pat_ids.TrimEnd('\0'));
            // The padding array has 124 entries even though nothing was written to it.
            Assert.Equal(124, rec.padding.Length);
        }

        [Fact]
        public void ShortBlocksGiveDefaults()
        {
            // Blocks shorter than a header or record yield a default value with file id 0 and null
            // strings, with no exception.
            Assert.Equal(0, FM_PAT.HeaderFromArray(new byte[10]).id.file_id);
            Assert.Null(FM_PAT.RecordFromArray(new byte[100]).pat_name);
            Assert.Equal(0, FM_SCN.HeaderFromArray(new byte[10]).id.file_id);
            Assert.Null(FM_SCN.RecordFromArray(new byte[100]).scan_type);
        }

        [Fact]
        public void ScanHeaderRecordTypesAndLabel()
        {
            byte[] head = Block(FM_SCN.FM_SCN_SIZE, (ushort)FILE_ID.SCANS_FIL);
            // The scan header keeps total_scans at offset 8, two bytes later than total_pats in
            // the patient header.
            Put(head, 8, (ushort)2);
            Assert.Equal(2, FM_SCN.HeaderFromArray(head).total_scans);

            byte[] block = Block(FM_SCN.FM_SCN_SIZE);
            Put(block, Off<FM_SCN.SCAN_RECORD>("scan_type"), "BODY");
            Put(block, Off<FM_SCN.SCAN_RECORD>("technologist"), (byte)0xC3);
            Put(block, Off<FM_SCN.SCAN_RECORD>("technologist") + 1, (byte)0xA9);
            Put(block, Off<FM_SCN.SCAN_RECORD>("scan_type_no"), (byte)ScanTypeNumber.Body);
            Put(block, Off<FM_SCN.SCAN_RECORD>("scnr_id"), "SCN-42");
            Put(block, Off<FM_SCN.SCAN_RECORD>("rpt_status"), (ushort)3);
            FM_SCN.SCAN_RECORD rec = FM_SCN.RecordFromArray(block);
            Assert.Equal("BODY", rec.scan_type.TrimEnd('\0'));
            Assert.Equal("SCN-42", rec.scnr_id.TrimEnd('\0'));
            Assert.Equal(3, rec.rpt_status);
            Assert.True(FM_SCN.ScanIsType(rec, ScanTypeNumber.Body));
            Assert.False(FM_SCN.ScanIsType(rec, ScanTypeNumber.APSpine));
            // Labels are ten characters, padded with spaces where the text is shorter.
            Assert.Equal(" Body     ", FM_SCN.GetLabel((ScanTypeNumber)rec.scan_type_no));
        }

        [Fact]
        public void ScanTypeRulesAndLabels()
        {
            // The family checks are not plain name matches: the NDF body counts as body and an
            // angulated AP spine as spine, while lateral spine, the normals types, the Comac
            // forearm and research do not.
            Assert.True(FM_SCN.ScanTypeIsBody(ScanTypeNumber.NDF_Body));
            Assert.False(FM_SCN.ScanTypeIsBody(ScanTypeNumber.Research));
            Assert.True(FM_SCN.ScanTypeIsSpine(ScanTypeNumber.APSpine_Angulated));
            Assert.False(FM_SCN.ScanTypeIsSpine(ScanTypeNumber.LateralSpine));
            Assert.True(FM_SCN.ScanTypeIsHip(ScanTypeNumber.Hip_Right));
            Assert.False(FM_SCN.ScanTypeIsHip(ScanTypeNumber.Normals_Hip));
            Assert.True(FM_SCN.ScanTypeIsForearmXRHA(ScanTypeNumber.FA_Left_XR_HA));
            Assert.False(FM_SCN.ScanTypeIsForearmXRHA(ScanTypeNumber.FA_Left_XR_Comac));
            Assert.True(FM_SCN.ScanTypeIsHeel(ScanTypeNumber.Heel_Left));
            Assert.False(FM_SCN.ScanTypeIsHeel(ScanTypeNumber.Normals_Heel));
            // Related types can share a label, and a type without one gets ten spaces, so each
            // label shown here is ten characters.
            Assert.Equal("Research  ", FM_SCN.GetLabel(ScanTypeNumber.Research_Apollo));
            Assert.Equal("Sm Subject", FM_SCN.GetLabel(ScanTypeNumber.SmallSubject_pDEXA));
            Assert.Equal("          ", FM_SCN.GetLabel(ScanTypeNumber.QC_APSpine));
        }
    }

    public class RegionTests
    {
        /// <summary>
        /// Builds a regions header with the record count as a four-byte value at offset 8; Block
        /// supplies the id.
        /// </summary>
        static byte[] RegHeader(uint total)
        {
            byte[] head = Block(FM_REG.FM_REG_SIZE, (ushort)FILE_ID.REGIONS_FIL);
            Put(head, 8, total);
            return head;
        }

        [Fact]
        public void LoadKeepsRecordsDropsEmptySlotsAndSumsComplexRegions()
        {
            byte[] l2 = Region("L2", 1, 1.5f, 2.0f, 0);
            Put(l2, 7, (byte)0xC3);
            Put(l2, 8, (byte)0xA9);
            // The header counts 3 while five blocks follow: a plain L2, an all-zero block, NECK as
            // a complex region (0x21) and two unnamed blocks with shapes 0x22 and 0x31.
            FM_REG reg = new FM_REG(Join(RegHeader(3), l2,
                new byte[FM_REG.FM_REG_SIZE],
                Region("NECK", 4, 1.0f, 1.0f, 0x21),
                Region("", 0, 0.5f, 0.25f, 0x22),
                Region("", 0, 9f, 9f, 0x31)));
            // The all-zero block is dropped and the unnamed blocks do not become records of their
            // own, so two remain.
            Assert.Equal(2, reg.records.Count);
            Assert.Equal("L2\u00C3\u00A9", reg.records[0].reg_type);
            Assert.Equal(1.5f, reg.records[0].tot_bon_min);
            Assert.Equal("NECK", reg.records[1].reg_type);
            // NECK absorbs the 0x22 block, which shares its high nibble 2: minimum 1.0 + 0.5 = 1.5
            // and area 1.0 + 0.25 = 1.25, while the 9s of the 0x31 block are not added.
            Assert.Equal(1.5f, reg.records[1].tot_bon_min);
            Assert.Equal(1.25f, reg.records[1].tot_bon_area);
            Assert.Equal((byte)REG_SHAPE.Complex, reg.records[1].shape);
        }

        [Fact]
        public void LoadRefusesAWrongIdAndATruncatedComplexRegion()
        {
            byte[] wrongId = Join(RegHeader(1), Region("L2", 1, 1, 1, 0));
            Put(wrongId, 0, (ushort)FILE_ID.SCANS_FIL);
            // Unlike FM_NORM, the constructor does not throw on a wrong id; it leaves records
            // empty.
            Assert.Empty(new FM_REG(wrongId).records);
            Assert.False(new FM_REG(true).LoadFromArray(wrongId));
            // A header counting one region that is complex (0x21) is refused when the block after
            // it also carries 0x21.
            Assert.False(new FM_REG(true).LoadFromArray(Join(RegHeader(1), Region("NECK", 4, 1, 1, 0x21), Region("", 0, 1, 1, 0x21))));
            Assert.True(new FM_REG(true).LoadFromArray(Join(RegHeader(1), Region("L2", 1, 1, 1, 0))));
            // A header counting zero regions, with no blocks after it, loads successfully.
            Assert.True(new FM_REG(true).LoadFromArray(RegHeader(0)));
        }

        [Fact]
        public void NibbleHelpers()
        {
            FM_REG reg = new FM_REG();
            // Each packed byte holds two four-bit values: 0x3A has 3 in the high nibble as point
            // and 10 in the low nibble as line, and PtLnToFpos packs them back.
            Assert.Equal(3, reg.FposToPoint(0x3A));
            Assert.Equal(10, reg.FposToLine(0x3A));
            Assert.Equal(0x3A, reg.PtLnToFpos(3, 10));
            // The complex sequence number is the high nibble and the quad number the low one; the
            // Make methods replace only that nibble, so 7 turns 0x25 into 0x75 or 0x27.
            Assert.Equal(0x2, reg.GetComplexSeqNo(0x25));
            Assert.Equal(0x5, reg.GetComplexQuadNo(0x25));
            Assert.Equal(0x75, reg.MakeComplexSeqNo(0x25, 7));
            Assert.Equal(0x27, reg.MakeComplexQuadNo(0x25, 7));
        }
    }

    public class ScanDataSetupTests
    {
        [Fact]
        public void ScanDataHeaderAndAnalysisFlags()
        {
            // Offsets in the scan-data header: line count at 10, analysis flags at 208, the first
            // normal record number at 234 and analysis time at 250.
            byte[] block = Block(FM_SCD.FM_SCD_HEADER_SIZE, (ushort)FILE_ID.SCDFILE);
            Put(block, 10, (ushort)120);
            // 0x13 sets bits 0, 1 and 4, and three of the five flag checks below report true.
            Put(block, 208, (short)0x13);
            Put(block, 234, (ushort)7);
            Put(block, 250, 123456u);
            FM_SCD.SCD_HEADER head = FM_SCD.HeaderFromArray(block);
            Assert.Equal((ushort)FILE_ID.SCDFILE, head.id.file_id);
            Assert.Equal(120, head.num_lin);
            Assert.Equal(7, head.normal_rec_num[0]);
            Assert.Equal(123456u, head.analysis_time);
            Assert.True(FM_SCD.SCD_AlternateR(head));
            Assert.True(FM_SCD.SCD_STCorrection(head));
            Assert.False(FM_SCD.SCD_ST_QC(head));
            Assert.False(FM_SCD.SCD_FA_InclExcl(head));
            Assert.True(FM_SCD.SCD_FatAdjustment(head));
            Assert.Equal(0, FM_SCD.HeaderFromArray(new byte[100]).id.file_id);
        }

        [Fact]
        public void SetupLoadsFromAWholeFileAndPrintsItsShid()
        {
            // 2048 bytes is a size the loader accepts; the next test shows 2000 bytes is refused.
            byte[] block = Block(2048, (ushort)FILE_ID.SETUP_FIL);
            Put(block, Off<FM_SET.FM_SETUP>("scnr_id"), "SCN-42");
            for (int i = 0; i < FM_SET.FM_SET_SHID_SIZE; i++)
            {
                // The shid bytes run 1 upward in file order, so the printed form below shows the
                // order the loader reports them in.
                Put(block, Off<FM_SET.FM_SETUP>("shid") + i, (byte)(i + 1));
            }
            string folder = NewFolder();
            FM_SET set = new FM_SET();
            string path = WriteFile(folder, "SETUP", block);
            // another program holds the file open for reading only
            using (File.OpenRead(path))
            {
                // The load runs while this handle is still open, so it has to work next to an
                // existing reader.
                Assert.True(set.LoadHeaderFromFile(path));
            }
            Assert.Equal("SCN-42", set.setup.scnr_id);
            // SHIDtoString prints the bytes last to first as two-digit hex, joined by spaces
            // unless false is passed.
            Assert.Equal("08 07 06 05 04 03 02 01", set.SHIDtoString());
            Assert.Equal("0807060504030201", set.SHIDtoString(false));
        }

        [Fact]
        public void SetupRefusesAShortWrongOrMissingFile()
        {
            string folder = NewFolder();
            byte[] wrongId = Block(2048, (ushort)FILE_ID.SCANS_FIL);
            // Each bad case returns false instead of throwing: 48 bytes short of 2048, a
            // scans-file id, and a path that does not exist.
            Assert.False(new FM_SET().LoadHeaderFromFile(WriteFile(folder, "SHORT", Block(2000, (ushort)FILE_ID.SETUP_FIL))));
            Assert.False(new FM_SET().LoadHeaderFromFile(WriteFile(folder, "WRONG", wrongId)));
            Assert.False(new FM_SET().LoadHeaderFromFile(Path.Combine(folder, "NONE")));
        }
    }
}
