namespace SolidWorks.Interop.swconst
{
    using System;
    using System.Runtime.InteropServices;

    // Only the members this add-in reads. The document, body, open, save, destroy, unit-type and
    // option values are the application's documented integers; the STL quality values and the
    // preference ids are this copy's own numbering, which the stand-in host reads through these
    // same enums.

    [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDocumentTypes_e")]
    public enum swDocumentTypes_e
    {
        swDocNONE = 0,
        swDocPART = 1,
        swDocASSEMBLY = 2,
        swDocDRAWING = 3
    }

    [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swBodyType_e")]
    public enum swBodyType_e
    {
        swSolidBody = 0
    }

    [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swOpenDocOptions_e")]
    public enum swOpenDocOptions_e
    {
        swOpenDocOptions_Silent = 1
    }

    [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSaveAsVersion_e")]
    public enum swSaveAsVersion_e
    {
        swSaveAsCurrentVersion = 0
    }

    /// <summary>
    /// Bit flags: callers add them, so Silent + Copy is 3.
    /// </summary>
    [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSaveAsOptions_e")]
    public enum swSaveAsOptions_e
    {
        swSaveAsOptions_Silent = 1,
        swSaveAsOptions_Copy = 2
    }

    [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swDestroyNotify_e")]
    public enum swDestroyNotify_e
    {
        swDestroyNotifyDestroy = 0,
        swDestroyNotifyHidden = 1
    }

    [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swUserUnitsType_e")]
    public enum swUserUnitsType_e
    {
        swLengthUnit = 0,
        swAngleUnit = 1
    }

    [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swUserPreferenceOption_e")]
    public enum swUserPreferenceOption_e
    {
        swDetailingNoOptionSpecified = 0
    }

    [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swSTLQuality_e")]
    public enum swSTLQuality_e
    {
        swSTLQuality_Coarse = 1,
        swSTLQuality_Fine = 2,
        swSTLQuality_Custom = 3
    }

    [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swUserPreferenceToggle_e")]
    public enum swUserPreferenceToggle_e
    {
        swSTLBinaryFormat = 1,
        swSTLDontTranslateToPositive = 2,
        swSTLShowInfoOnSave = 3
    }

    /// <summary>
    /// swExportStlUnits holds a swLengthUnit_e value.
    /// </summary>
    [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e")]
    public enum swUserPreferenceIntegerValue_e
    {
        swSTLQuality = 1,
        swExportStlUnits = 2,
        swUnitsLinear = 3,
        swUnitsAngular = 4
    }

    /// <summary>
    /// Lengths in metres, angles in radians, density in kg/m³.
    /// </summary>
    [TypeIdentifier("4687F359-55D0-4CD3-B6CF-2EB42C11F989", "SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e")]
    public enum swUserPreferenceDoubleValue_e
    {
        swSTLDeviation = 1,
        swSTLAngleTolerance = 2,
        swMaterialPropertyDensity = 3
    }
}
