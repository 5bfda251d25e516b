internal class SwVersion
{
    /// <summary>
    /// Const values are copied into callers at compile time; rebuild them after changes.
    /// </summary>
    public const string SwCompany = "Tellenix Systèmes SolidWorks Corporation";
    public const string SWCopyright = "© 2026 Tellenix Systèmes SolidWorks Corporation";
    public const string SWAppVersion = "6.34.0.1038";

    public SwVersion()
    {
    }
}
