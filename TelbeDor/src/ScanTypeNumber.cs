/*
 * Enumerates scan types as byte codes: ordinary scans count up from 0, QC scans start at 200, and
 * normals entries start at 251.
 */
namespace TelbeDor
{
    /// <summary>
    /// Common scan types known to the system.
    /// </summary>
    public enum ScanTypeNumber : byte
    {
        /// <summary>
        /// Unnumbered members take the previous value plus one, so APSpine is 1 and Research_Apollo
        /// is 25.
        /// </summary>
        ScanTypeAll = 0,
        APSpine,
        Hip_Left,
        Hip_Right,
        Body,
        Research,
        SmallSubject,
        LateralSpine,
        FA_Left_XR_Comac,
        FA_Right_XR_Comac,
        DF_Body,
        NDF_Body,
        FA_Left_pDEXA,
        FA_Right_pDEXA,
        FA_Left_XR_HA,
        FA_Right_XR_HA,
        Research_pDEXA,
        SmallSubject_pDEXA,
        FA_Left_Discovery,
        FA_Right_Discovery,
        Research_Discovery,
        SmallSubject_Discovery,
        APSpine_Angulated,
        Heel_Left,
        Heel_Right,
        Research_Apollo,
        Mandible = 26,
        QC_APSpine = 200,
        QC_FA_Right,
        QC_FA_Right_Discovery,
        QC_Heel_Right,
        QC_SoftTissue,
        /// <summary>
        /// Normals_Hip lands on 255, the largest byte value, so no member can follow it.
        /// </summary>
        Normals_Heel = 251,
        Stratec_Research,
        Normals_FA_HA,
        Normals_FA_Comac,
        Normals_Hip
    };
}
