using System;
using System.IO;
using System.Runtime.InteropServices;

namespace TelbeDor
{
    /// <summary>
    /// Manages the Setup datafile.
    /// </summary>
    public sealed class FM_SET
    {
        #region Fields

        public FM_SET.FM_SETUP setup;

        public const int FM_SET_MAJOR_VER = 0x00;
        public const int FM_SET_MINOR_VER = 10;
        public const int FM_SET_SCNR_ID_L = 11;
        public const int FM_SET_CAL_ID_L = 6;
        public const int FM_SET_SCN_NAME_LEN = 11;
        public const int FM_DEF_QC_ID_L = 7;
        public const int FM_SET_OAC_SIZE = 8;
        public const int FM_SET_SHID_SIZE = 8;
        public const int FM_SET_ATTR_L = 9;
        public const int FM_SET_TXT_L = 76;
        public const int FM_SET_NLINES = 3;
        public const int FM_SET_EXP_TXT = 38;

        public enum SYS_OPTIONS_1 : uint
        {
            None = 0,
            date_style = 0x0001,
            head_of_table = 0x0002,
            /// <summary>
            /// This is a mask of two bits, 0x4 and 0x8, not a single flag; det_ref_mode and
            /// hip_nck_hgt are masks in the same way.
            /// </summary>
            sum_ref_mode = 0x000C,
            det_ref_mode = 0x0030,
            drop_down_click = 0x0040,	/* indicates after dropdown screen click to execute (default) */
            u_metal_detect = 0x0080,	/* default on */
            uheated_source = 0x0100,	/* heated source constantly running */
            ulohman_source = 0x0200,
            uhigh_speed = 0x0400,	/* default high speed */
            image_smoothing = 0x0800,
            z_scan = 0x1000,	/* S_Curve default record of z scan */
            hip_nck_hgt = 0x6000,	/* hip measurements by default */
            hip_wrds_mode = 0x8000,
            /// <summary>
            /// Shifted values take bits 16 to 17; st_cal covers bits 19 to 20, which overlap
            /// gen_sct_scn and sman_sct_scn, so testing these flags needs masks.
            /// </summary>
            hip_angl_mode = 0x0003 << 16,
            hip_scn_siz = 1 << 18,
            gen_sct_scn = 1 << 19,	/* 1.9.42 import <-> scan */
            sman_sct_scn = 1 << 20,	/* 1.9.42 import <-> scan */
            ha_forearm = 1 << 21,	/* 1.9.42 forearm scans */
            alt_r_ana = 1 << 22,      /* 1.9.42 analysis */
            st_cal = 0x03 << 19,	/* 1.9.49 st_calibration mode */
            wards_region = 1 << 25,	/* 1.9.42 */
            no_pat_pos_instr = 1 << 26,	/* 1.9.42 */
            no_cal_instr = 1 << 27,	/* 1.9.42 */
            exp_cal_dicom = 1 << 28,	/* 1.9.42 */
            spine_is_set = 1 << 29,	/* 1.9.42 mandatory setting of lspine/hip alignment */
            spine_l1_l4 = 1 << 30,	/* 1.9.42 L1-L4 measurements */
            /// <summary>
            /// The u suffix is needed because 1 &lt;&lt; 31 as an int would be negative and could
            /// not be used as a uint enum value.
            /// </summary>
            disable_cal_auto_cf = 1u << 31	/* 1.9.42 only used for test for before PSS */
        };

        public enum SYSTEM_FEATURES : uint
        {
            None = 0x00000000,
            LSpine = 0x00000001,
            Research = 0x00000002,
            SmSubject = 0x00000004,
            STComp = 0x00000008,
            Forearm = 0x00000010,
            BodyBMC = 0x00000020,
            BodyBMDArea = 0x00000040,
            BodyST = 0x00000080,
            FrcRiskEdit = 0x00000100,
            STCal = 0x00000200,
            DICOM = 0x00000400,
            Workstation = 0x00000800,
            TenYear = 0x00001000,
            DICOM2011 = 0x00002000,
            BCReports = 0x00004000,
            Mandible = 0x00008000,
            SupineFA = 0x00010000,
        };

        /// <summary>
        /// Structure of every Setup datafile.
        /// </summary>
        [StructLayout(LayoutKind.Sequential,
            Pack = 1,
            Size = 2048)]
        public struct FM_SETUP
        {
            /// <summary>
            /// These 4 bytes are the first bytes of the file, and LoadHeaderFromFile checks file_id
            /// here against SETUP_FIL, which is 11.
            /// </summary>
            public FM_IDENTIFICATION id;     /* file id = 11, major ver, minor ver */

            public uint sys_version;           /* sum of modules installed */
            public uint opt1;                  /* various system options */
            public UInt16 dflt_disk;        /* WorkStation compatibility
                                        * 0 is DefaultHardDrive
                                        * 1 is DefaultFloppy
                                        *
                                        * Scan_Ok checks hard drive first,
                                        * then floppy drive.
                                        * Analysis uses dflt_disk preference.
                                        * Is always Hard Drive in current
                                        * unversion mode.
                                        */

            /* All units standard are metric */

            /* STANDARD PA SPINE */
            public float pnt_res_spn;          /* pnt res spinal mm */
            public float lin_res_spn;          /* lin res spinal mm */
            public float scn_wid_spn;          /* scan width spinal mm */
            public float scn_spd_spn;          /* scan spinal speed per pnt seconds */

            /* HIP */
            public float pnt_res_hip;          /* pnt res hip mm */
            public float lin_res_hip;          /* lin res hip mm */
            public float scn_wid_hip;          /* scan width hip mm */
            public float scn_spd_hip;          /* scan spinal speed per pnt seconds */

            /* BODY */
            public float pnt_res_bod;          /* pnt res body mm */
            public float lin_res_bod;          /* lin res body mm */
            public float scn_wid_bod;          /* scan width body mm */
            public float scn_spd_bod;          /* scan spinal speed per pnt seconds */

            /* GENERAL */
            public float pnt_res_gen;          /* pnt res gen mm */
            public float lin_res_gen;          /* lin res gen mm */
            public float scn_wid_gen;          /* scan width gen mm */
            public float scn_spd_gen;          /* scan spinal speed per pnt seconds */

            /* Original Printout Options */
            public UInt16 print_len;        /* possible 9-11 inches */
            public UInt16 print_color;      /* color not implemented -- NOT TESTED */
            public UInt16 print_copies;     /* number of copies not implemented */
            public FM_SET_PRT_HEADER p_header; /* some printer settings */

            public float x_limit;              /* x limits of Fan-beam Scanner */
            public float y_limit;              /* y limits of Fan-beam Scanner */
            public float x_home;               /* x home position of Fan-beam */
            public float y_home;               /* y home position of Fan-beam */

            /// <summary>
            /// ByValTStr keeps SizeConst characters including the terminator, so the longest cal_id
            /// that can be stored is FM_SET_CAL_ID_L - 1 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FM_SET_CAL_ID_L)]
            public string cal_id;                   /* last calibration */
            public uint u_cal_date;       /* last calibration update date yymmdd */
            public uint u_cal_time;       /* last calibration update time hhmmss */

            /* replaced cal_scan with U_cal_scan_version 8.01 */
            public UInt16 u_cal_scan_ver;   /* u_cal_scan_version number, BOOL   */
            public UInt16 u_open1;          /* data filler 2 */
            public uint u_open2;          /* data filler 3 */

            /* default body marks 8.01 */
            public float u_dflt_mark_a_x;      /* default left body alignment */
            public float u_dflt_mark_a_y;
            public float u_dflt_mark_b_x;      /* default right body alignment */
            public float u_dflt_mark_b_y;

            /* calibration coefficients arc method 8.01 */
            /* The comments in Setup.h are for old parameters 8.01 */
            public UInt16 u_cal_arcs;       /* Calibration software u_cal_arcs */
            public double u_cal_cross1;        /* 0.0-replaced k1 calibration coefficient */
            public double u_cal_cross2;        /* u_cal_cross2 parameter crossover arc */

            /* 1.0-replaced the above parameter calibration software routine
             * puts in U_cal_cross1 at calibration time. This parameter is derived in
             * calibrate_crossover software routine.
             */
            public double cal_k1;              /* calibration constant 1 */
            public double cal_k2;              /* calibration constant 2 */
            public double cal_k3;              /* calibration constant 3 */
            public double cal_k4;              /* calibration constant 4 */

            /* background sample ROI's from calibration 1.0 */
            public uint u_back_lo;        /* background sample lo : default 20 */
            public uint u_back_hi;        /* background sample high : default 230 */
            public uint u_body_air_beam;  /* body air beam: see manual: default 1 */

            public UInt16 u_disc_lo;        /* not used, was : discriminator lo limit */
            public UInt16 u_disc_hi;        /* not used, was : discriminator hi limit */

            /* color spectrum current uses a default and this parameter is
             * not set by calibration or by manual selection */
            public UInt16 color_spect;      /* computer color spectrum using fill in */
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FM_SET_SCNR_ID_L)]
            public string scnr_id;
            /* Allow file to record these values */
            public UInt16 u_cal_total_arcs; /* replaces cal_screen */
            public double u_cal_table_bone;    /* variation table bone measurement */
            public double u_cal_table_water;   /* variation table water measurement */
            public uint u_cal_table_low;  /* table low when calibrated */
            public uint u_cal_air_low;    /* air low when calibrated */
            public UInt16 showbase;         /* show ref lines on printout plots */
            public UInt16 def_results;      /* default results box display */
            public float unused1;
            public float unused2;

            /* Standard Research x ray scan parameters units are in mm, mm and seconds */
            public float pnt_res_lspn;         /* pnt res LSPN */
            public float lin_res_lspn;         /* lin res LSPN */
            public float scn_wid_lspn;         /* scan width LSPN */
            public float scn_spd_lspn;         /* scan speed LSPN */

            public float pnt_res_sman;         /* pnt res SMAN Small subject */
            public float lin_res_sman;         /* lin res SMAN */
            public float scn_wid_sman;         /* scan width SMAN */
            public float scn_spd_sman;         /* scan speed SMAN */

            public Int16 dflt_fixed;        /* real time default fixed disk on = 0 off = 1 */
            public Int16 dflt_removable;    /* real time default removable */

            public float scn_wid_lspn_sct;         /* scan width LSPN exported scan */
            public float scn_wid_hip_sct;

            /* dbl-click response speed */
            public sbyte dbl_clk_spd;       /* v 1.9.43 */

            /* forearm params v 1.9.49 */
            public UInt16 forearm_dsrl_opt;
            public UInt16 forearm_dsrl_val;
            public UInt16 u_forearm_dsrp_opt;
            public UInt16 u_forearm_dsrp_val;
            public UInt16 u_forearm_psrl_opt;
            public UInt16 forearm_psrl_val;
            public UInt16 u_forearm_psrp_opt;
            public UInt16 u_forearm_psrp_val;
            public UInt16 forearm_sw_opt;
            public UInt16 forearm_sw_val;
            public UInt16 forearm_darl_opt;
            public UInt16 forearm_darl_val;
            public UInt16 forearm_darp_opt;
            public UInt16 forearm_darp_val;
            public UInt16 forearm_dawb_opt;
            public UInt16 forearm_parl_opt;
            public UInt16 forearm_parl_val;
            public UInt16 forearm_parp_opt;
            public UInt16 forearm_parp_val;

            public float pnt_res_fa;
            public float lin_res_fa;
            public float scn_spd_fa;
            public float scn_spd_fa_sct;

            /* gen/sm scan added at the end of setup record */
            public float pnt_res_gen_sct;  /* pnt res gen */
            public float lin_res_gen_sct;  /* lin res gen */
            public float scn_wid_gen_sct;  /* scan width gen */
            public float scn_spd_gen_sct;  /* scan spinal speed per pnt */

            public float pnt_res_sman_sct;  /* pnt res gen */
            public float lin_res_sman_sct;  /* lin res gen */
            public float scn_wid_sman_sct;  /* scan width gen */
            public float scn_spd_sman_sct;  /* scan speed per pnt */

            /* report printing */
            public UInt16 print_calib_copies;
            public UInt16 print_page2;
            public UInt16 print_mode;  /* 0 = graphics  1 = Prep style */

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FM_SET_SCN_NAME_LEN)]
            public string gen_scn_name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FM_SET_SCN_NAME_LEN)]
            public string sman_scn_name;
            public float area_factor;
            public float bmc_factor;
            public byte disp_findex;

            /* added firmware 1.9.43 */
            public float pnt_res_lspn_sct;
            public float pnt_res_hip_sct;
            public float lin_res_lspn_sct;
            public float lin_res_hip_sct;
            public float scn_spd_lspn_sct;
            public float scn_spd_hip_sct;

            /* added version 1.9.47 for scan history */
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FM_DEF_QC_ID_L)]
            public string qc_id;
            public float qc_bmd;
            public float qc_bmd_sd;


            /* added version 1.9.47 for ROIs */
            public float lfa_styloid_x;
            public float lfa_styloid_y;
            public float rfa_styloid_x;
            public float rfa_styloid_y;

            /* added for 1.9.49 */
            /* On Axis */
            public UInt16 ao_enable;
            public UInt16 spn_mark_on_axis;    /* Replaced by: disp_findex  */
            public UInt16 gen_mark_on_axis;
            public UInt16 sman_mark_on_axis;
            public UInt16 lspn_snap_scan_enable;
            public UInt16 sman_snap_scan_degree;
            public UInt16 gen_snap_scan_degree;

            public UInt16 spn_metal_detect;
            public UInt16 lspn_metal_detect;
            public UInt16 hip_metal_detect;
            public UInt16 bod_metal_detect;
            public UInt16 sman_metal_detect;
            public UInt16 gen_metal_detect;
            public UInt16 fa_metal_detect;

            /* Skew */
            public UInt16 skew_initialized;     /* Has initialization performed after installing new scanner */
            public UInt16 x_skew;       /* Saved X horizontal skew angle */
            public UInt16 y_skew;       /* Saved Y vertical skew angle   */

            /* PSS */
            public UInt16 pss_enabled_p1;
            public UInt16 pss_enabled_p2;
            public UInt16 pss_enabled_qa;
            /* TDU */
            public UInt16 tdu_comport;

            /* IBMCF */
            /*Canada Multi use  or  China 1)extraUPSN 2) LayerInRegion 3) BitsPerLayer 4) TopBotSum */
            public UInt16 ibmcf_type;    /* Coefficient type - CAN_MU or CHINA */
            public float u_ibmcf_value1; /* Available values - PED_ORIG,NORMAL,FIXED or DIFFERENT_PED,DIFFERENT_ARM,DIFFERENT_HIP */
            public float u_ibmcf_value2; /* Available values - UB_PED,UB_NORMAL or -- *//* normal bone geometry limited - 0.92 or -- */
            public float u_ibmcf_value3; /* Available values - LB_NORMAL,LB_FATTY,LB_MUSCULAR or -- *//* about average - .975 or -- */
            public float u_ibmcf_value4; /* Available values - AUTO_ZONES,MANUAL_ZONES,FIXED_ZONES order or -- *//* normal pediatrics - 1.036 or -- */

            public UInt16 scn_lps_gen;
            public UInt16 scn_lps_gen_sct;
            public UInt16 scn_lps_sman;
            public UInt16 scn_lps_sman_sct;

            /* FA Regions */
            public UInt16 fa_ROIsInUse;  /* 0 = New FM348 or Upgraded FM94 Default Regions, 1 = Old ORIGINAL FM94 Default Regions */

            public UInt16 DisableAutoQABackup; /* 0 = Auto QA Backup enabled, 1 = DISABLED */
            public UInt16 pss_enabled_japanese; /* Japanese reporting enabled? */

            /* put these three here 0=OFF 1=ON */
            public UInt16 print_page1;
            public UInt16 print_jrep;
            public UInt16 move_home_enable;     /* home scanhead after every dual-femur scan */

            /* japanese reporting values */
            /* changed to double from float */
            public double BMCHistAveWidth; /* BMC hisogram bar width (default 0.002261) */

            /* the following were moved in from above */
            public UInt16 ROIControlType;  /* fixed(RAW_HEALTHY_BONE) = 0, variable = 1, fixed(AUTO_ADJUSTED) = 2 */
            public UInt16 AgeDisplayPrec;  /* Precision of Age Display in DEXA Report 0=MONTH,1=YEAR,2=ONE_DECIMAL_PLACE */
            public UInt16 IkisROIMode;     /* Ikis (Hip)   0 - use left impositioning scan when both exist */
                                    /* 1 - always use left impositioning scan */
                                    /* 2 - always use right impositioning scan */

            public UInt16 print_scan_history;   /* OFF = 0, ON = 1  Scan History printing flag */

            public float ibmcf_value1;  /* Available values - PED_ORIG, NORMAL, FIXED, DIFFERENT_PED, DIFFERENT_ARM, */
                                /*                    DIFFERENT_HIP, QC_BASED, COMALLUNITS, VERTEC_1.01. NO_IBMCF */

            public float ibmcf_value2;  /* Available values - UBMCALPROJ, UBMCALBLNEB, USERUBMC. NOT USED IF NO_IBMCF */

            public float ibmcf_value3;  /* Available values - LEAN_BONE, FATBODY, MUSCLEBODY, TRMUSCLE, NOT USED IF NO_IBMCF */

            public float ibmcf_value4;  /* Available values - IBMCF_AUTO_ZONES, MANUAL_ZONES, FIXED_ZONES, USER_ZONES, NOT USED IF NO_IBMCF */
            public float ibmcf_value5;  /* IBMCF for QC = Factor */
            public float ibmcf_value6;  /* for SBMD - NOT USED IF NO_IBMCF */

            public UInt16 default_print_header_no; /* Use for custom printing header selection 0 or 1 for backwards compatibility*/

            public UInt16 Enable_XR_Stissue_Comp; /* Developement - May show alternate Mark B and C calc icons*/


            /* Operational Accuracy Calibration Parameters */
            public uint scan_sequence_no; /* Increments with each scan, allowing scans to be uniquely sequenced. */
            public UInt16 arm_msr_dvc_disabled;
            /// <summary>
            /// With Pack = 1 this 8-byte mask sits right after the fields before it, with no
            /// alignment padding added.
            /// </summary>
            public ulong oac;             /* Operational Accuracy Calibration Mask */

            /*  sBMD */
            public UInt16 pss_enabled_sBMD;
            public UInt16 prsbmd_page1;
            public UInt16 prsbmd_page2;
            public UInt16 prsbmd_jrep;
            public UInt16 prsbmd_scan_history;
            public UInt16 prsbmd_sbmd;

            /*Storage for SHID */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = FM_SET_SHID_SIZE)]
            public byte[] shid;
            public UInt16 sw_version;

            /* add for version 1.9.57 */
            public UInt16 print_basic_report;
            public UInt16 pss_enabled_basic;
            /* end add for version 1.9.57 */

            /* add for version 1.9.59 */
            public float pnt_res_heel;       /* pnt res heel mm */
            public float lin_res_heel;       /* pnt res heel mm */
            public float scn_wid_heel;       /* scan width heel mm */
            public float scn_spd_heel;       /* scan heel speed per pnt seconds */

            public UInt16 scn_lps_heel;

            public uint last_print_date;  /* yymmdd printed */
            public uint last_print_time;  /* hhmmss printed */

            public UInt16 FAAutoWidthControlEnab;

            public UInt16 data_export;

            /* Armpad added for FA Guidance 11.03.2014 */
            public float armpad_l_m;
            public float armpad_l_b;
            public float armpad_r_m;
            public float armpad_r_b;
            
            public uint u_st_cal_date;    /* yymmdd */
            public uint u_st_cal_time;    /* hhmmss */

            public float cal_t1;       /* calibration constant 1 */
            public float cal_t2;       /* calibration constant 2 */
            public float cal_t3;       /* calibration constant 3 */
            public float cal_t4;       /* calibration constant 4 */

            public float fat_factor;
            public float lean_factor;
            public float qc_fat;
            public float qc_fat_sd;
            public float qc_lean;
            public float qc_lean_sd;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FM_DEF_QC_ID_L)]
            public string st_qc_id;

            public UInt16 bod_st_corr;    /* enable */
            public UInt16 gen_st_corr;    /* enable */
            public UInt16 sman_st_corr;   /* enable */

            /// <summary>
            /// These text sizes come from FM_SET_EXP_TXT: 38 + 26 gives 64 characters, 38 - 6 gives
            /// 32, and 38 - 22 gives 16.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (FM_SET_EXP_TXT + 26))]
            public string InstitutionName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (FM_SET_EXP_TXT + 26))]
            public string InstitutionAddress_1;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (FM_SET_EXP_TXT + 26))]
            public string InstitutionAddress_2;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (FM_SET_EXP_TXT - 6))]
            public string InstitutionCity;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (FM_SET_EXP_TXT - 6))]
            public string InstitutionState;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (FM_SET_EXP_TXT - 22))]
            public string InstitutionPostalCode;

            /// <summary>
            /// This field is private but still takes up one byte of the layout; removing it would
            /// move every field after it.
            /// </summary>
            private byte SerialPortNum;

            /* added for 12.1 register synchronization */
            public UInt16 mand_metal_detect;  /* for Mandible */
            public UInt16 image_enhancement; /* Added Bug 7341 Image Enhancement will be set Background radiology in Setup program */
            public UInt16 research_regional_r; /*To turn on and off "Regional Results" in Research Reports*/
            public UInt16 wb_fat_adjustment; 
            public UInt16 rss_fat_adjustment; 
        };

        /// <summary>
        /// Structure of a printer setup text line.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FM_SET_TXT_LINE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FM_SET_ATTR_L)]
            public string attri_buf;    /* font attributes buffer FM_SET_ATTR_L + termination by NULL */
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = FM_SET_TXT_L)]
            public string txtbuf;       /* text string buffer FM_SET_TXT_L + termination by NULL */
        }

        /// <summary>
        /// Structure of a printer setup header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FM_SET_PRT_HEADER
        {
            public FM_SET_TXT_LINE headbuf1;
            public FM_SET_TXT_LINE headbuf2;
            public FM_SET_TXT_LINE headbuf3;
        }
        #endregion Fields

        /* Public Instance Methods */

        /// <summary>
        /// Creates a Setup structure with default values
        /// </summary>
        public FM_SET()
        {
            // A new struct starts with every number at zero and every string and array at null;
            // the fields set below are the only ones given values.
            setup = new FM_SET.FM_SETUP();

            /* file identification fill in version numbers */
            setup.id.file_id = (int)FILE_ID.SETUP_FIL; /* this is the correct file_id */
            setup.id.major_ver = FM_SET_MAJOR_VER;
            setup.id.minor_ver = FM_SET_MINOR_VER;

            // The strings are set to empty instead of left null so that marshalling writes
            // zero-filled fixed buffers for them.
            setup.InstitutionAddress_1 = "";
            setup.InstitutionAddress_2 = "";
            setup.InstitutionCity = "";
            setup.InstitutionName = "";
            setup.InstitutionPostalCode = "";
            setup.InstitutionState = "";
            setup.cal_id = "";
            setup.gen_scn_name = "";
            setup.qc_id = "";
            setup.scnr_id = "";
            setup.sman_scn_name = "";
            setup.st_qc_id = "";
            // shid must have exactly FM_SET_SHID_SIZE elements, because ByValArray marshalling and
            // SHIDtoString both expect 8 bytes.
            setup.shid = new byte[FM_SET_SHID_SIZE];
        }

        /// <summary>
        /// Attempts to find the file and read data to create this structure
        /// </summary>
        /// <returns>False if not found or does not read Setup's file_id</returns>
        public bool LoadHeaderFromFile(string filename)
        {
            if (!File.Exists(filename))
                return false;

            var fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            // The buffer is exactly one marshalled FM_SETUP, 2048 bytes because of the Size on the
            // StructLayout, so only the first record of the file is read and any trailing bytes
            // are ignored.
            byte[] rawdata = new byte[Marshal.SizeOf(typeof(FM_SETUP))];
            var length = 0;
            // A single Read may return fewer bytes than asked, so reading loops until the whole
            // record is filled or the stream ends.
            while (length < Marshal.SizeOf(typeof(FM_SETUP)))
            {
                var read = fs.Read(rawdata, length, rawdata.Length - length);
                // Zero means end of file; the loop stops and the short length is caught by the
                // size check below.
                if (read == 0)
                    break;
                length += read;
            }

            // The array is pinned so its address stays fixed while PtrToStructure copies the raw
            // bytes into the struct fields.
            GCHandle handle = GCHandle.Alloc(rawdata, GCHandleType.Pinned);
            // This first unmarshal goes into a local only to check file_id, so a wrong or short
            // file leaves this.setup holding its earlier values.
            FM_SETUP setup = (FM_SETUP)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(FM_SETUP));

            // A file shorter than 2048 bytes is rejected even if its id matches, because the
            // record would be partly zero-filled.
            if ((length < Marshal.SizeOf(typeof(FM_SETUP))) || (setup.id.file_id != (int)FILE_ID.SETUP_FIL))
            {
                // The handle and the stream are released on the failure path as well; a pinned
                // handle that is never freed keeps the array fixed in memory.
                handle.Free();
                fs.Close();
                return false;  // File is too small or not SETUP_FIL.
            }

            // The same pinned bytes are unmarshalled a second time, now into the instance field,
            // only after both checks have passed.
            this.setup = (FM_SETUP)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(FM_SETUP));
            handle.Free();
            fs.Close();
            return true;
        }

        /// <summary>
        /// Adds .NET string support to SHID. Format is {7},{6},{5},{4},{3},{2},{1},{0}
        /// </summary>
        public string SHIDtoString(bool spaces = true)
        {
            string format;
            if (spaces)
            {
                // Each byte takes exactly two lowercase hex digits, for example 10 gives "0a", so
                // the spaced form is always 23 characters and the unspaced form is always 16.
                format = "{0:x2} {1:x2} {2:x2} {3:x2} {4:x2} {5:x2} {6:x2} {7:x2}";
            }
            else
            {
                format = "{0:x2}{1:x2}{2:x2}{3:x2}{4:x2}{5:x2}{6:x2}{7:x2}";
            }
            // The bytes are printed in reverse index order, so shid[7] comes first; for bytes 01
            // 02 03 04 05 06 07 08 at indexes 0 to 7 the text is "08 07 06 05 04 03 02 01", or
            // "0807060504030201" without spaces.
            return string.Format(format,
                setup.shid[7],
                setup.shid[6],
                setup.shid[5],
                setup.shid[4],
                setup.shid[3],
                setup.shid[2],
                setup.shid[1],
                setup.shid[0]); /* ordering by most significant byte */
        }
    }
}
