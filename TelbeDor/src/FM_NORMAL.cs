namespace TelbeDor
{
    /// <summary>
    /// Metadata for the return value to a norms query.
    /// </summary>
    public enum FM_NORM_VALUE
    {
        /// <summary>
        /// The values start at 1, so 0 is not a valid value.
        /// </summary>
        TScore = 1, /* NORM_TSCORE */
        ZScore,     /* NORM_ZSCORE */
        YoungRef,
        AgeMatch,
        BMD
    }

    /// <summary>
    /// Numeric representations of region types for regions and normals
    /// </summary>
    public enum REG_TYPE_NO
    {
        /// <summary>
        /// From FM_REG_L2 = 1 the members count up without gaps up to FM_REG_RAMUS, so inserting a
        /// member shifts every number after it.
        /// </summary>
        FM_REG_NONE = 0,
        FM_REG_L2 = 1,        /* L2 Spinal scans */
        FM_REG_L3,          /* L3 Spinal scans */
        FM_REG_L4,          /* L4 Spinal scans */
        FM_REG_NECK,        /* Hip Scans */
        FM_REG_TROC,        /* Reserved */
        FM_REG_WARDS,
        FM_REG_HEAD,        /* Body Scans*/
        FM_REG_TRUNK,
        FM_REG_PELVIS,
        FM_REG_LEGS,
        FM_REG_RIGHT_ARM,
        FM_REG_LEFT_ARM,
        FM_REG_TOTAL,
        FM_REG_FAT,
        FM_REG_CHEST,
        FM_REG_ABDOMEN,
        FM_REG_LAT_L3,		/* Lateral Spinal scans */
        FM_REG_LAT_L4,
        FM_REG_LAT_L2,
        FM_REG_DISTAL,
        FM_REG_PROXIMAL,
        FM_REG_DISTAL_RAD,	/* Forearm */
        FM_REG_PROXIMAL_RAD,	/* Forearm */
        FM_REG_HEAD_NB,		/* Featureless regions means defined by regional_processing and
                                heredity to parent, used in BM_Update and Analysis and Preprocessing */
        FM_REG_CHEST_NB,
        FM_REG_MIDRIFF_NB,
        FM_REG_PELVIS_NB,
        FM_REG_L_LEG_NB,
        FM_REG_R_LEG_NB,
        FM_REG_L_ARM_NB,
        FM_REG_R_ARM_NB,
        FM_REG_SHAFT,
        FM_REG_IKIS,		/* Hip */
        FM_REG_HIP_TSBMD,
        FM_REG_AP_L24_SBMD,	/* sBMD regions */
        FM_REG_OS_CALCIS,
        FM_REG_L1,		/* lateral spines */
        FM_REG_AP_L14_SBMD,	/* sBMD regions */
        FM_REG_MANBODY,
        FM_REG_RAMUS,
        /// <summary>
        /// Composite regions take the top of the byte range, 248 to 255, apart from the single
        /// regions below them.
        /// </summary>
        FM_REG_L124 = 248,		/* composite region */
        FM_REG_ARMS = 249,		/* composite region */
        FM_REG_F_INDEX = 250,		/* composite region render an average of total and the femur */
        FM_REG_LAT_L23 = 251,		/* composite region */
        FM_REG_LAT_L34 = 252,		/* composite region */
        FM_REG_ARMS_NORM = 253,		/* composite region */
        FM_REG_L224 = 254,		/* composite region */
        FM_REG_SPCL_REG = 255		/* composite special region region dependent */
    }

    /// <summary>
    /// Metadata for a type of normal data in the datafile.
    /// </summary>
    public enum NORM_DATA_TYPE
    {
        NORM_BMD = 1,
        NORM_BMC,
        NORM_AREA,
        NORM_HEIGHT,
        NORM_WIDTH,
        /// <summary>
        /// From here on the numbers are written out; they go on from the implicit run 1 to 5
        /// without a gap.
        /// </summary>
        NORM_LSTM = 6,
        NORM_FAT_MASS = 7,
        NORM_TOT_MASS = 8,
        NORM_LEAN_MASS = 9,
        NORM_PER_FAT = 10,
        NORM_TBMC_LBM = 11,
        NORM_DBMD_PBMD = 12,
        NORM_SBMD = 13,
        NORM_SIRI = 14,
        NORM_BROZEK = 15,
        NORM_TOTALFAT_PCT = 16
    }
}
