/*
 * Tests CRegHelper: where Init finds its settings key, how values of each kind are stored and read
 * back, what a missing value reads as, the RunOnce entry that restarts the program, and that
 * DebugPrint writes to Trace only after enable.
 */
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using VALVANIA.EC.UI;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// The same settings path in two forms, plain and under Wow6432Node, each tried under
    /// CurrentUser and LocalMachine.
    /// </summary>
    private const string PATH = @"Software\SelleTor\ExpressCache";
    private const string PATH_WOW = @"Software\Wow6432Node\SelleTor\ExpressCache";

    private static string FoundIn()
    {
        CRegHelper reg = new CRegHelper();
        // Init returns false when none of the locations exists, so the value is then null.
        return reg.Init() ? reg.GetValueKey("where") : null;
    }

    [Fact]
    public void Init_takes_CurrentUser_before_LocalMachine_and_the_plain_path_before_Wow6432Node()
    {
        // Each nested block adds a location that ranks above the ones before it: LocalMachine
        // Wow6432Node, then LocalMachine, then CurrentUser Wow6432Node, then CurrentUser, and the
        // value read follows the highest one present.
        Assert.Null(FoundIn());
        using (Ui.Registry(Registry.LocalMachine, PATH_WOW, "where", "LM wow"))
        {
            Assert.Equal("LM wow", FoundIn());
            using (Ui.Registry(Registry.LocalMachine, PATH, "where", "LM"))
            {
                Assert.Equal("LM", FoundIn());
                using (Ui.Registry(Registry.CurrentUser, PATH_WOW, "where", "CU wow"))
                {
                    Assert.Equal("CU wow", FoundIn());
                    using (Ui.Registry(Registry.CurrentUser, PATH, "where", "CU"))
                        Assert.Equal("CU", FoundIn());
                }
            }
        }
    }

    [Fact]
    public void Values_set_are_read_back_and_missing_ones_read_empty()
    {
        using (Ui.Registry(Registry.CurrentUser, PATH, null, null))
        using (Ui.Registry(Registry.LocalMachine, @"SOFTWARE\Zalvodor Corporation\ExpressCache", "InstallFolder", "/opt/ec"))
        {
            CRegHelper reg = new CRegHelper();
            Assert.True(reg.Init());
            reg.SetValueKey("name", "value");
            reg.SetUsedCacheKey("size", 42);
            reg.SetBoolValueKey("on", true);
            reg.SetBoolValueKey("off", false);
            reg.SetValueKey("text", "true");

            Assert.Equal("value", reg.GetValueKey("name"));
            Assert.Equal(42, reg.GetIntValueKey("size"));
            Assert.True(reg.GetBoolValueKey("on"));
            Assert.False(reg.GetBoolValueKey("off"));
            // A string that reads "true" still gives false, so GetBoolValueKey does not treat
            // string text as a boolean.
            Assert.False(reg.GetBoolValueKey("text"));
            // A missing value reads as "", 0 or false depending on its kind, never null and never
            // an exception.
            Assert.Equal("", reg.GetValueKey("missing"));
            Assert.Equal(0, reg.GetIntValueKey("missing"));
            Assert.False(reg.GetBoolValueKey("missing"));
            // The install folder is read from the LocalMachine path that RegECLocation and
            // RegECInstallFolderKey name, not from the settings key.
            Assert.Equal("/opt/ec", reg.GetStringValueKey(reg.RegECLocation, reg.RegECInstallFolderKey));
        }
    }

    [Fact]
    public void RunOnce_entry_starts_the_installed_program_silently_and_is_removed_once_or_twice()
    {
        using (Ui.Registry(Registry.CurrentUser, PATH, "InstallPath", "/opt/ec/"))
        using (Ui.Registry(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\RunOnce", null, null))
        {
            CRegHelper reg = new CRegHelper();
            reg.Init();
            RegistryKey runOnce = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce");

            reg.CreateRegRunOnceKey();
            // The command quotes InstallPath followed by ExpressCacheApp.exe and then adds -s;
            // InstallPath ends in a slash, and none is added.
            Assert.Equal("\"/opt/ec/ExpressCacheApp.exe\" -s", runOnce.GetValue("ExpressCacheUI"));
            reg.DeleteRegRunOnceKey();
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnce").GetValue("ExpressCacheUI"));
            // Deleting again, once the entry is gone, must not throw.
            reg.DeleteRegRunOnceKey();
        }
    }

    [Fact]
    public void DebugPrint_traces_only_when_enabled()
    {
        StringWriter written = new StringWriter();
        TextWriterTraceListener listener = new TextWriterTraceListener(written);
        Trace.Listeners.Add(listener);
        try
        {
            DebugPrint debugPrint = new DebugPrint();
            // Written before enable, so nothing may reach the listener; the regex is anchored at
            // ^, so any text before "EC:" fails the test.
            debugPrint.print("hidden");
            debugPrint.enable();
            debugPrint.print("shown");
            Trace.Flush();
            // The expected form is "EC: <source file>(<line>) - <message>".
            Assert.Matches(@"^EC: \S*SettingsTests\.cs\(\d+\) - shown\s*$", written.ToString());
        }
        finally
        {
            // Removed in finally, so that later tests do not write into this listener even when
            // the assertion fails.
            Trace.Listeners.Remove(listener);
        }
    }
}
