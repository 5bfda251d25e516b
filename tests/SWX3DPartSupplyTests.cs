/*
 * Calls DownloadManager's static helpers and constructor, and SWAddinComponent's registration
 * functions, directly. Each test gets a fresh temporary folder that is deleted afterwards.
 */
using System;
using System.IO;
using SWX3DPartSupply;
using Xunit;

// The catalog add-in's download rules and COM registration, through its own classes (no host needed).
// Run with MONO_IOMAP=all: the code joins paths with '\'.
public class SWX3DPartSupplyTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "psdl" + Guid.NewGuid().ToString("N"));

    public SWX3DPartSupplyTests() { Directory.CreateDirectory(dir); }
    public void Dispose() { Directory.Delete(dir, true); }

    void Touch(string name) { File.WriteAllText(Path.Combine(dir, name), "x"); }

    [Fact]
    public void UniqueFileNameCountsPastTheHighestNumberInUse()
    {
        // When no file of that name exists, the name comes back unchanged.
        Assert.Equal("a.zip", DownloadManager.getUniqueFname(dir, "a.zip"));
        Touch("a.zip");
        // The counter goes after the whole name, extension included.
        Assert.Equal("a.zip(1)", DownloadManager.getUniqueFname(dir, "a.zip"));
        for (int i = 1; i <= 10; i++)
            Touch("a.zip(" + i + ")");
        File.Delete(Path.Combine(dir, "a.zip(4)"));
        // Even with a(4) deleted the result is 11, not 4: free numbers below the highest one in
        // use are never reused.
        Assert.Equal("a.zip(11)", DownloadManager.getUniqueFname(dir, "a.zip"));
        // A folder that does not exist gives null, not a name.
        Assert.Null(DownloadManager.getUniqueFname(Path.Combine(dir, "missing"), "a.zip"));
    }

    [Fact]
    public void ConfigNameKeepsTheTextAfterTheFirstSlash()
    {
        Assert.Equal("Rev2", DownloadManager.GetValidatedConfigName("Default/Rev2"));
        // Only the first slash splits the name.
        Assert.Equal("b/c", DownloadManager.GetValidatedConfigName("a/b/c"));
        Assert.Equal("Plain", DownloadManager.GetValidatedConfigName("Plain"));
        // "n/a" comes back whole; the next test class relies on this for drops.
        Assert.Equal("n/a", DownloadManager.GetValidatedConfigName("n/a"));
    }

    [Fact]
    public void FlattenMovesNestedFilesToTheTopFolder()
    {
        Directory.CreateDirectory(Path.Combine(dir, "x", "y"));
        File.WriteAllText(Path.Combine(dir, "x", "f1.sldprt"), "1");
        File.WriteAllText(Path.Combine(dir, "x", "y", "f2.sldprt"), "2");
        // The same folder is both source and target, so files move up from every depth under it.
        DownloadManager.FlattenSubFolder(dir, dir);
        Assert.Equal("1", File.ReadAllText(Path.Combine(dir, "f1.sldprt")));
        Assert.Equal("2", File.ReadAllText(Path.Combine(dir, "f2.sldprt")));
        // Only files are checked; the emptied subfolders may remain.
        Assert.Empty(Directory.GetFiles(Path.Combine(dir, "x"), "*", SearchOption.AllDirectories));
    }

    [Fact]
    public void UnregisteringRemovesTheKeyRegistrationMade()
    {
        // RoundTrip takes the register and unregister actions, the registry key path and the
        // expected text, so the test needs no registry code of its own.
        Tests.Support.ComRegistration.RoundTrip(() => SWAddinComponent.RegisterFunction(typeof(SWAddinComponent)),
            () => SWAddinComponent.UnregisterFunction(typeof(SWAddinComponent)),
            @"SOFTWARE\SolidWorks\SW3DEAddinComponents\{6E2F72E9-D0F2-4728-98ED-F8019D317A28}", "3DEXPERIENCE Make addin component");
    }

    DownloadManager Manager(string json)
    {
        // The mode is passed by reference, so a fresh local is needed for each construction.
        CommandMode mode = CommandMode.eOpen;
        return new DownloadManager(json, "https://passport.invalid", dir, ref mode);
    }

    [Fact]
    public void ConstructorRecordsBadOrIncompleteJson()
    {
        // Each of these inputs is missing something: valid JSON, downloadUrl, fileName,
        // attributes, or attributes.fileName; the last one is null. All are recorded the same way
        // instead of throwing.
        Assert.Equal(DownloadErrorInfo.eBadDownloadUrl, Manager("not json").mDownloadErrorInfo);
        Assert.Equal(DownloadErrorInfo.eBadDownloadUrl, Manager("{\"fileName\":\"a.zip\",\"attributes\":{\"fileName\":\"a\"}}").mDownloadErrorInfo);
        Assert.Equal(DownloadErrorInfo.eBadDownloadUrl, Manager("{\"downloadUrl\":\"https://dl.invalid/a.zip\"}").mDownloadErrorInfo);
        Assert.Equal(DownloadErrorInfo.eBadDownloadUrl, Manager("{\"downloadUrl\":\"https://dl.invalid/a.zip\",\"fileName\":\"a.zip\"}").mDownloadErrorInfo);
        Assert.Equal(DownloadErrorInfo.eBadDownloadUrl, Manager("{\"downloadUrl\":\"https://dl.invalid/a.zip\",\"fileName\":\"a.zip\",\"attributes\":{}}").mDownloadErrorInfo);
        Assert.Equal(DownloadErrorInfo.eBadDownloadUrl, Manager(null).mDownloadErrorInfo);

        DownloadManager ok = Manager("{\"downloadUrl\":\"https://dl.invalid/a.zip\",\"fileName\":\"a.zip\",\"configName\":\"Rev2\",\"attributes\":{\"fileName\":\"a\"}}");
        Assert.Equal(DownloadErrorInfo.eNoErrorInformation, ok.mDownloadErrorInfo);
        // The target file is the download folder joined with fileName.
        Assert.Equal(Path.Combine(dir, "a.zip"), ok.DownloadFile);
        // The domain keeps the scheme and host and drops the path.
        Assert.Equal("https://dl.invalid", ok.GetDownloadDomain());
    }
}
