/*
 * Drives the installer's Program class through reflection, one scenery run at a time. Each test
 * makes a fresh folder under the temp path and writes a Scenery.cfg there. Run then moves the
 * current directory, resets the static fields and calls EditarEscenario. The assertions read back
 * the edited Scenery.cfg, the backup copies and SceneryInstaller.ini, which ReadIni decrypts with
 * the Encryption class. Program state lives in statics and the current directory belongs to the
 * whole process, so every run goes through Reset, and Dispose moves out of root before deleting
 * it.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

// Main stops at the licence check, so these tests start behind it: they call the
// program's private static methods as they stand and reset its static fields first,
// as a fresh process would have them. One class, so the tests never run side by side.
public class ProgramTests : IDisposable
{
    /// <summary>
    /// Passing true makes a missing assembly or type fail at load time, instead of returning null
    /// and failing later in GetMethod.
    /// </summary>
    static readonly Type ProgramType = Type.GetType("SceneryInstaller.Program, SceneryInstaller", true);
    static readonly Type EncryptionType = Type.GetType("SceneryInstaller.Encryption, SceneryInstaller", true);
    /// <summary>
    /// Expected blocks use the platform newline while Cfg keeps CRLF, which is why the uninstall
    /// test runs Cfg through Replace.
    /// </summary>
    static readonly string NL = Environment.NewLine;

    // The highest area and layer (100) stand in neither the first nor the last block.
    const string Cfg =
        "[General]\r\nTitle=FS World\r\nDescription=FS Scenery\r\nClean_on_Exit=TRUE\r\n\r\n" +
        "[Area.001]\r\nTitle=Default Terrain\r\nLocal=Scenery\\World\r\nLayer=1\r\nActive=TRUE\r\nRequired=TRUE\r\n\r\n" +
        "[Area.100]\r\nTitle=Addon Scenery\r\nLocal=Addon Scenery\r\nLayer=100\r\nActive=TRUE\r\nRequired=FALSE\r\n\r\n" +
        "[Area.099]\r\nTitle=Propeller Objects\r\nLocal=Scenery\\Props\r\nLayer=99\r\nActive=TRUE\r\nRequired=FALSE\r\n";

    /// <summary>
    /// A new GUID for each test instance keeps folders from earlier runs from colliding with this
    /// one.
    /// </summary>
    readonly string root = Path.Combine(Path.GetTempPath(), "SceneryInstallerTests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Captured at construction, before any Run moves the process into a folder under root.
    /// </summary>
    readonly string previousDirectory = Directory.GetCurrentDirectory();

    public ProgramTests() { Directory.CreateDirectory(root); }

    public void Dispose()
    {
        // After Run the current directory still points inside root, so it has to leave root before
        // the tree is deleted.
        Directory.SetCurrentDirectory(previousDirectory);
        Directory.Delete(root, true);
    }

    static object Call(string method, params object[] args)
    {
        // Invoke wraps any exception thrown by the called method in TargetInvocationException.
        return ProgramType.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
    }

    static FieldInfo Field(string name)
    {
        return ProgramType.GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
    }

    static void Reset(string rutaDelScenery)
    {
        // Sets the listed fields to null, zero and empty string. RutaDelScenery comes last; the
        // uninstall test gives it a folder with a trailing separator.
        foreach (string name in new[] { "sc", "scw", "scf" }) Field(name).SetValue(null, null);
        foreach (string name in new[] { "LayerTmp", "Layer" }) Field(name).SetValue(null, 0);
        foreach (string name in new[] { "AreaTmp", "Area" }) Field(name).SetValue(null, "");
        Field("RutaDelScenery").SetValue(null, rutaDelScenery);
    }

    // One run of the program: "install NAME", "install NAME noini" or "uninstall" from the scenery folder.
    static void Run(string sceneryFolder, string cfgFolder, string command, string name, bool noIni)
    {
        // The scenery folder becomes current because the appended block's Local and the ini
        // location both come from it.
        Directory.SetCurrentDirectory(sceneryFolder);
        Reset(cfgFolder);
        Call("EditarEscenario", command, name, noIni);
    }

    string Folder(string name)
    {
        string path = Path.Combine(root, name);
        Directory.CreateDirectory(path);
        return path;
    }

    /// <summary>
    /// The key order here (Active, Required, then Layer) differs from Cfg's blocks and matches what
    /// an install appends.
    /// </summary>
    static string Block(string area, string title, string local, int layer)
    {
        return "[Area." + area + "]" + NL + "Title=" + title + NL + "Local=" + local + NL +
               "Active=TRUE" + NL + "Required=FALSE" + NL + "Layer=" + layer + NL;
    }

    static string ReadIni(string folder)
    {
        byte[] raw = File.ReadAllBytes(Path.Combine(folder, "SceneryInstaller.ini"));
        // Decrypted, the ini holds the area header, title and layer joined by bars, for example
        // [Area.101]|Alpha|101.
        return (string)EncryptionType.GetMethod("DecryptString").Invoke(null, new object[] { raw, "ENCRYPTION_KEY_PLACEHOLDER", true });
    }

    [Fact]
    public void BannerShowsTitleOperatingSystemAndFrameworkVersion()
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // Restored in finally, so a failing call cannot leave later output going into this
        // StringWriter.
        Console.SetOut(output);
        try
        {
            Reset("");
            Call("LogoInfo");
        }
        finally { Console.SetOut(console); }

        string text = output.ToString();
        Assert.Contains("*       Scenery Installer - Sample Author CC 2011       *", text);
        Assert.Contains("Operating System: Legacy Windows version. Not supported by this application.", text);
        Assert.Contains(" - .NET Framework 2.0 installed version: " + Environment.Version, text);
        Assert.Equal("", Field("RutaDelScenery").GetValue(null));
    }

    [Fact]
    public void InstallBacksUpAppendsNextAreaAndLayerAndWritesIni()
    {
        string scenery = Folder("Alpha");
        File.WriteAllText(Path.Combine(scenery, "Scenery.cfg"), Cfg);

        // Area 100 and layer 100 sit in a middle block of Cfg, so the expected 101 shows that
        // every block is scanned for the highest value.
        Run(scenery, "", "install", "Alpha", false);

        Assert.Equal(Cfg, File.ReadAllText(Path.Combine(scenery, "Scenery_CFG_before_installing_Alpha.cfg")));
        // The original text is kept and the new block follows after one blank line.
        Assert.Equal(Cfg + NL + Block("101", "Alpha", scenery, 101), File.ReadAllText(Path.Combine(scenery, "Scenery.cfg")));
        Assert.Equal("[Area.101]|Alpha|101", ReadIni(scenery));
    }

    [Fact]
    public void InstallNoIniAppendsTheBlockWithoutIni()
    {
        string scenery = Folder("Alpha");
        File.WriteAllText(Path.Combine(scenery, "Scenery.cfg"), Cfg);

        Run(scenery, "", "install", "Alpha", true);

        Assert.Equal(Cfg + NL + Block("101", "Alpha", scenery, 101), File.ReadAllText(Path.Combine(scenery, "Scenery.cfg")));
        Assert.False(File.Exists(Path.Combine(scenery, "SceneryInstaller.ini")));
    }

    [Fact]
    public void InstallOfATitleAlreadyThereAppendsNoSecondBlock()
    {
        string scenery = Folder("Props");
        File.WriteAllText(Path.Combine(scenery, "Scenery.cfg"), Cfg);

        // Area.099 already has this title, so the file stays unchanged, yet the ini still records
        // that block.
        Run(scenery, "", "install", "Propeller Objects", false);

        Assert.Equal(Cfg, File.ReadAllText(Path.Combine(scenery, "Scenery.cfg")));
        Assert.StartsWith("[Area.099]|Propeller Objects|", ReadIni(scenery));
    }

    [Fact]
    public void UninstallRemovesTheBlockAndLowersLaterAreasAndHigherLayers()
    {
        string cfgFolder = Folder("Simulator") + Path.DirectorySeparatorChar;
        string alpha = Folder("Alpha"), beta = Folder("Beta");
        File.WriteAllText(cfgFolder + "Scenery.cfg", Cfg);
        // Alpha gets Area.101 with layer 101 and Beta gets 102, so removing Alpha must renumber
        // Beta down to 101.
        Run(alpha, cfgFolder, "install", "Alpha", false);
        Run(beta, cfgFolder, "install", "Beta", false);
        string installed = File.ReadAllText(cfgFolder + "Scenery.cfg");

        // No name is passed, so the ini in the current folder decides which block is removed.
        Run(alpha, cfgFolder, "uninstall", "", false);

        Assert.Equal(installed, File.ReadAllText(cfgFolder + "Scenery_CFG_before_uninstalling_Alpha.cfg"));
        // The expected file holds the original blocks with platform newlines, then Beta renumbered
        // to 101, then a trailing newline.
        Assert.Equal(Cfg.Replace("\r\n", NL) + NL + Block("101", "Beta", beta, 101) + NL, File.ReadAllText(cfgFolder + "Scenery.cfg"));
        Assert.False(File.Exists(Path.Combine(alpha, "SceneryInstaller.ini")));
        // Only the existence of Beta's ini is checked, not its contents after the renumbering.
        Assert.True(File.Exists(Path.Combine(beta, "SceneryInstaller.ini")));
    }
}
