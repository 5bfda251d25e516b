/// <summary>
/// Holds version, title, add-in and identifier strings as compile-time constants, plus one static
/// method that builds a key string from a byte table.
/// </summary>
internal class SwVersion {
    private SwVersion() {
    }

    /// <summary>
    /// Each byte is XOR-ed with its one-based position, and at every odd index the previous,
    /// already XOR-ed byte is appended as a char. As a result only even-index bytes reach the key,
    /// whose length is half the table's, rounded down.
    /// </summary>
    public static string SwDocumentManagerLicenseKey() {
        byte[] encodedKey = new byte[] { 0, 0, 0, 0 };
        string key = string.Empty;
        for (int i = 0; i < encodedKey.Length; i++) {
            encodedKey[i] = (byte)(encodedKey[i] ^ (i + 1));
            if ((i & 1) == 1) {
                key += ((char)encodedKey[i - 1]).ToString();
            }
        }
        return key;
    }

    public const string SOLIDWORKS_VERSION_TITLE = "SOLIDWORKS 2025";
    public const string SwCompany = "Tellenix Systèmes SolidWorks Corporation";
    public const string SWCopyright = "© 2025 Tellenix Systèmes SolidWorks Corporation";
    public const string SWTrademark = "";
    public const string SWCulture = "";
    /// <summary>
    /// The leading 33 matches SolidWorksMajorVersion, SolidWorksMajorVersionNumber and the .33
    /// suffix of the add-in ProgIDs below, so these values change together.
    /// </summary>
    public const string SWAppVersion = "33.1.0.0005";
    public const string SWFileVersion = "33.1.0.0005";
    public const string SolidWorksMajorVersion = "33";
    public const string SolidWorksVersion = "2025";
    public const int SolidWorksMajorVersionNumber = 33;
    /// <summary>
    /// These installer and electrical versions start with the year 2025 in place of 33, matching
    /// SolidWorksVersion and the titles.
    /// </summary>
    public const string SWINS_FileVersion = "2025.1.0.0005";
    public const string SWINS_AppVersion = "2025.1.0.0005";
    public const string SWINS_Copyright = "© 1995-2025, DrariVia Corporation.  All rights reserved.";
    public const string SWINS_Trademark = "DrariVia is a trademark of DrariVia Corporation";
    public const string SWE_FileVersion = "2025.1.0.0005";
    public const string SWE_AppVersion = "2025.1.0.0005";
    public const string SWE_VersionTitle = "SOLIDWORKS Electrical 2025";
    public const string ESX_VersionTitle = "Electrical Schematic Design 2025";
    public const string SwSocial_Addin = "SwSocial.SwAddin.33";
    public const string SwSocial_Description = "SOLIDWORKS Social 2025";
    public const string SwSocial_Title = "SOLIDWORKS Social 2025";
    public const string SwForum_Addin = "SldForum.SwAddin.33";
    public const string SwForum_Description = "SOLIDWORKS Forum 2025";
    public const string SwForum_Title = "SOLIDWORKS Forum 2025";
    public const string SwXps_Addin = "SwXPS.SwAddin.33";
    public const string SwXps_Title = "SOLIDWORKS XPS Driver 2025";
    /// <summary>
    /// Identifiers are stored as bare GUID strings without braces.
    /// </summary>
    public const string SLDXps_GUID = "767d97c8-53c5-4200-aeba-183c11ceb4da";
    public const string SLDSocial_GUID = "e9832ed1-340b-4a7c-8c40-e7a06eeaa2b3";
    public const string SLDForum_GUID = "71a30710-85ee-434f-9d8a-215e64b61843";
    public const string PartReviewer_GUID = "17c9bdb6-2119-43e1-9930-670ed146d3a0";
    public const string OuterDispProxy_GUID = "52a262c0-56b6-4532-9cdd-0e6da57ecaf4";
    public const string SwFeedback_SendFeedback_GUID = "9ebee304-494a-4eaf-9d30-571dd07b6404";
    public const string MacroBuilder_GUID = "60fe3340-0094-4fed-8b90-93015c0893c0";
    public const string CWLite_GUID = "1edcf032-048f-4052-804e-30ad0cba6b15";
    public const string SW3DSearch_GUID = "02d767e5-d95a-4157-b580-139ad266f4ac";
    public const string SWEntitlementCLR_GUID = "b5c0d98d-ff5f-4342-8068-1f9b7f288fbe";
    public const string CircuitWorks_Main_GUID = "04f43103-8840-426e-8903-d7f42fb3669e";
    public const string CircuitWorks_ICwSwAddin_GUID = "1d803b98-d9dd-498b-a33e-6abb7c28a607";
    public const string CircuitWorks_Tree_GUID = "cbcf9295-679f-4aa8-aa05-ad0d4cc7be8b";
    /// <summary>
    /// Holds the same GUID string as CWLite_GUID.
    /// </summary>
    public const string CircuitWorksLite_ClassId = "1edcf032-048f-4052-804e-30ad0cba6b15";
    public const string CircuitWorksLite_InterfaceId = "08eebb0c-cb7e-4a3d-ae16-e8fd5d0c80ab";
    public const string CircuitWorksLite_EventsId = "34411694-3142-49ef-8107-9756741dff73";
}
