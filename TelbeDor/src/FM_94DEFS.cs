using System;
using System.Runtime.InteropServices;

namespace TelbeDor
{
    /// <summary>
    /// Identifies file and its format.
    /// </summary>
    /// <remarks>
    /// file_id = 9  :   major_ver =  4, minor_ver = 0 - Stratec HIP scan and header
    /// file_id = 9  :   major_ver =  3, minor_ver = 0 - Blue Book/BodyComp HIP scan and header
    /// file_id = 9  :   major_ver =  2, minor_ver = 0 - Old Hip Scan
    /// file_id = 9  :   major_ver =  1, minor_ver = 0 - PA SPINE CIRCA OCT/NOV 95 - v 1.4 and SUBSEQUENT MORE RECENT
    /// file_id = 23 :   major_ver =  1, minor_ver = 0 Database identification strings (DUAL)
    /// file_id = 28 :   major_ver =  1, minor_ver = 0 Reserved
    /// </remarks>
    [StructLayout(LayoutKind.Sequential, Pack=1, Size=4)]
    public struct FM_IDENTIFICATION 
    {
        /// <summary>
        /// File identifiers are stored in 16 bits, and the layout is fixed at 4 bytes: the id, then
        /// minor_ver, then major_ver.
        /// </summary>
        public UInt16 file_id;       /* could be up to 16 convenient ID more than enough */
        public byte minor_ver;
        public byte major_ver;
    }

    /// <summary>
    /// FM_94 datafile identifiers.
    /// </summary>
    public enum FILE_ID
    {
        /// <summary>
        /// The members after CALIB_FIL count up from 1, so SETUP_FIL is 11; adding or reordering
        /// members changes the ids that files on disk are checked against.
        /// </summary>
        CALIB_FIL   = 1,    /* Scan data area */
        ERRORS_DAT,         /* File of pointers */
        /// <summary>
        /// This placeholder keeps NORMALS_FIL at 4 and every later id at its stored value.
        /// </summary>
        unused3,
        NORMALS_FIL,        /* Scan data area */
        PATIENTS_FIL,       /* File of pointers */
        REGIONS_FIL,        /* File of pointers */
        REMARKS,            /* File of pointers */
        ROUTINES_DAT,       /* File of pointers */
        SCANS_FIL,          /* Scan data area */
        SCDFILE,            /* Scan data area */
        SETUP_FIL,          /* Scan data area */
        RESTART_FIL,        /* Scan data area */
        TABLE_FIL,          /* File of pointers */
        HEADERS_FIL,        /* Scan data header area */
        QC_FIL,             /* Scan data header area */
        PATTERNS_DAT,       /* File of pointers */
        SPOOL_FIL,          /* PC only spooled data */
        CALIB_DAT,          /* File of pointers */
        XTRACT,             /* File of pointers */
        HELP_DAT,           /* File of pointers to variable length strings */
        DETECTOR_FIL,       /* PC condat filename */
        PRINTSS_DAT,        /* Text database of printer setup parameters */
        ASCS_FIL,           /* Text database of AA pos */
        CONDWAIT_DAT,       /* Event to suspend condat pwrite */
        SERVICE_FIL,        /* Service file for storing various items */
        JAPANREP_FIL,       /* Japanese report and Scan File History multiple logins and logouts */
        TENYEAR_FIL,        /* bmd database file */
        MAJOSTEO_FIL        /* BodyComp Only - changes to MSS script to accommodate MO Hip Fx study - Bug#9400 */
    }

    /// <summary>
    /// Modes of operation in the FM 94 API and scan database.
    /// </summary>
    public enum FM_MODE
    {   MODE_ADD = 10,
        MODE_READ = 20,
        MODE_READ_DATA = 21,
        MODE_WRITE  = 30,
        MODE_WRITE_DATA = 31,
        MODE_WRITE_DBG = 32,    /* write things to the debugger area */
        MODE_REWRITE = 33,  /* used for persistent data appending */
        MODE_DELETE  = 40,
        MODE_FIRST   = 50,
        MODE_FIRST_ID = 51,
        MODE_FIRST_NM = 52,
        MODE_LAST = 53,
        MODE_NEXT = 63,
        MODE_NEXT_ID = 64,
        MODE_NEXT_NM = 65,
        MODE_PREV = 70,
        MODE_PREV_ID = 71,
        MODE_PREV_NM = 72,
        MODE_FIND = 80,
        MODE_FIND_ID = 81,
        MODE_FIND_NM = 82,
        MODE_FIND_SQ = 83, /* Search for matching quality control scan sequence */
        MODE_VOL = 120,
        MODE_COPY = 121,
        MODE_SYS = 122,
        MODE_M_DRV = 130,   /* Not supported */
        MODE_D_DRV = 131,
        MODE_EXACT = 140,
        MODE_PARTIAL = 141,
        MODE_ANY = 142,
        MODE_ENABLE = 143,
        MODE_TITLE = 144,
        MODE_PED = 145,
        MODE_CAL = 150,
        MODE_SCAN = 151,
        MODE_ACC = 160,
        MODE_CREATE = 161,
        MODE_LAST_ABS = 162  /* Reserved */
    }
}
