// Tests through the example's host and the stand-in engine, in one class since its state is static.
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using FirstREPOPlugin;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class PluginTests : IDisposable
{
    private const string ConfigPath = "BepInEx/config/com.custom.virtualinventoryslots.cfg";

    private readonly TextWriter console = Console.Out;
    /// <summary>
    /// Every Console.WriteLine lands here, including each GUI.Box and GUI.Label call and each
    /// Logger line, so the asserts read the drawn panel as text.
    /// </summary>
    private readonly StringWriter screen = new StringWriter();
    /// <summary>
    /// Only Start sets this, and Dispose dereferences it, so every test must call Start.
    /// </summary>
    private Host host;

    public PluginTests()
    {
        if (File.Exists(ConfigPath))
            File.Delete(ConfigPath);

        Console.SetOut(screen);
    }

    public void Dispose()
    {
        Console.SetOut(console);
        // Engine keeps its component list in a static field. Destroying these objects lets the
        // next frame drop them, so one test's plug-in and grabber get no Update or OnGUI calls in
        // a later test.
        Object.Destroy(host.grabber.gameObject);
        Object.Destroy(host.inventory.gameObject);
        Object.Destroy(host.plugin.gameObject);
    }

    // =====================================================
    // Helpers
    // =====================================================

    // Writes the config file if given, starts the host and plays the commands.
    private void Start(string config = null, string commands = "equip Gun")
    {
        if (config != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, config);
        }

        host = new Host();
        Play(commands);
    }

    // Plays one frame per command and returns what they printed.
    private string Play(string commands)
    {
        // The returned text starts at this offset, so it holds only the frames of these commands.
        int printed = screen.GetStringBuilder().Length;

        foreach (string command in commands.Split('\n'))
        {
            host.Play(command);
        }

        return screen.ToString().Substring(printed);
    }

    private ItemEquippable Hold(string name)
    {
        ItemEquippable item = Host.NewItem(name);
        // Grabbing directly plays no frame, unlike the host's hold command. The item is in the
        // hand but in no spot.
        host.grabber.GrabObject(item.GetComponent<PhysGrabObject>());
        return item;
    }

    // Sets a config entry of the running plug-in, as a user would in game.
    private void SetConfig<T>(string field, T value)
    {
        ((ConfigEntry<T>)typeof(VirtualInventorySlotsPlugin)
            .GetField(field, BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(host.plugin)).Value = value;
    }

    /// <summary>
    /// This counts GUI.Box calls, each printed on its own line starting with "Box", and ignores
    /// Label lines.
    /// </summary>
    private static int Boxes(string frame) => Regex.Matches(frame, "^Box ", RegexOptions.Multiline).Count;

    // =====================================================
    // Loading
    // =====================================================

    [Fact]
    public void LoadingWritesTheDefaultsAndShowsThreeEmptyRows()
    {
        // "wait 0" plays a single frame without equipping anything, so every standard spot stays
        // empty.
        Start(null, "wait 0");
        string config = File.ReadAllText(ConfigPath);
        Assert.Contains("Enabled = true", config);
        Assert.Contains("AdditionalSlots = 3", config);

        string panel = screen.ToString();
        Assert.Contains("Slots loaded.", panel);
        Assert.Contains("Box   (1650, 923, 250, 122) Virtual Inventory", panel);
        Assert.Equal(3, Regex.Matches(panel, "[4-6] : \\(Empty\\)").Count);
        Assert.DoesNotContain("7 :", panel);
    }

    [Fact]
    public void LoadingReadsTheFileAndClampsItsSlotCount()
    {
        // The file is written before Host adds the plug-in, whose Awake reads it. A count of 9 is
        // clamped to 6 and written back, and 6 slots starting at key 4 give rows 4 through 9.
        Start("[General]\n# a comment\nEnabled = false\nAdditionalSlots = 9\n");

        Assert.Contains("Disabled (retrieve still available)", screen.ToString());
        Assert.Contains("9 : (Empty)", screen.ToString());
        Assert.Contains("AdditionalSlots = 6", File.ReadAllText(ConfigPath));
    }

    // =====================================================
    // Store and retrieve
    // =====================================================

    [Fact]
    public void ExampleRunsTheReadmeSample()
    {
        Start(null, "press 4\nhold Flashlight\npress 4\nequip Gun\npress 4\nhold Crowbar\npress 5\npress 4\nwait 3");
        string output = screen.ToString();
        int at = 0;

        foreach (string expected in new[] { "6 : (Empty)", "Hold an item first.",
            "Equip at least one normal slot first.", "Stored in virtual slot 1", "4 : Flashlight",
            "Stored in virtual slot 2", "5 : Crowbar", "Retrieving virtual slot 1", "4 : (Empty)" })
        {
            // Each search starts where the previous match was found, so a string that appears only
            // earlier in the output fails the test.
            at = output.IndexOf(expected, at, StringComparison.Ordinal);
            Assert.True(at >= 0, expected + " missing or out of order in:\n" + output);
        }

        // Everything after the last panel title must hold no further box, which means the status
        // box is gone after the 3-second wait.
        Assert.DoesNotContain("Box", output.Substring(output.LastIndexOf("Virtual Inventory", StringComparison.Ordinal)));
    }

    [Fact]
    public void KeyFourStoresTheHeldItemAndRetrievesItAgain()
    {
        // The default "equip Gun" fills spot 0. Without it, storing is refused with "Equip at
        // least one normal slot first."
        Start();
        ItemEquippable flashlight = Hold("Flashlight");

        string stored = Play("press 4");
        Assert.True(flashlight.IsEquipped());
        Assert.False(host.grabber.grabbed);
        Assert.Contains("4 : Flashlight", stored);
        Assert.Contains("Stored in virtual slot 1", stored);

        string retrieved = Play("press 4");
        Assert.False(flashlight.IsEquipped());
        Assert.Contains("4 : (Empty)", retrieved);
        Assert.Contains("Retrieving virtual slot 1", retrieved);
    }

    [Fact]
    public void StoreRefusalsLeaveTheSlotEmpty()
    {
        Start();

        // Plays one frame with key 4 down, then checks that row 4 stays empty and that the given
        // message is shown.
        void Refused(string message)
        {
            string frame = Play("press 4");
            Assert.Contains("4 : (Empty)", frame);
            Assert.Contains(message, frame);
        }

        Refused("Hold an item first.");

        // This object can be grabbed but has no ItemEquippable, so there is nothing the plug-in
        // can equip.
        host.grabber.GrabObject(new GameObject("Rock").AddComponent<PhysGrabObject>());
        Refused("This item cannot be stored.");

        // An item that is already equipped is refused as well.
        Hold("Rope").RequestEquip(0, 1001);
        Refused("This item cannot be stored.");

        Hold("Flashlight");
        // The wait lets the status of the last refusal expire, so the count below can only see a
        // status box from this press.
        Play("wait 3");
        SetConfig("enabledConfig", false);
        Assert.Equal(1, Boxes(Play("press 4")));

        SetConfig("enabledConfig", true);
        // Unequipping the Gun makes IsOccupied false for every spot.
        host.inventory.GetAllSpots()[0].CurrentItem.RequestUnequip();
        Refused("Equip at least one normal slot first.");
    }

    [Fact]
    public void RetrieveBranches()
    {
        Start();
        ItemEquippable flashlight = Hold("Flashlight");
        Play("press 4");
        ItemEquippable crowbar = Hold("Crowbar");
        Play("press 5");
        ItemEquippable rope = Hold("Rope");
        Play("press 6");
        // When the plug-in is disabled, retrieving is still allowed, as the status text in the
        // loading test says.
        SetConfig("enabledConfig", false);

        // The item is unequipped outside the plug-in, so key 4 finds it no longer equipped,
        // reports the slot as empty and clears the row.
        flashlight.RequestUnequip();
        string emptied = Play("press 4");
        Assert.Contains("Virtual slot is empty.", emptied);
        Assert.Contains("4 : (Empty)", emptied);

        Assert.Contains("Retrieving virtual slot 3", Play("press 6"));
        Assert.False(rope.IsEquipped());

        // A destroyed object compares equal to null, so row 5 turns empty on the next frame
        // without any key press.
        Object.Destroy(crowbar.gameObject);
        Assert.Contains("5 : (Empty)", Play("wait 0"));
    }

    // =====================================================
    // Panel
    // =====================================================

    [Fact]
    public void PanelKeepsStoredRowsWhenTheSettingIsLoweredAndDropsTheStatusAfterThreeSeconds()
    {
        // With 5 slots the keys run from 4 to 8. Pressing 8 stores the Crowbar in slot 5 and draws
        // two boxes: the panel and the status.
        Start("[General]\nAdditionalSlots = 5\n", "equip Gun\nhold Crowbar");
        Assert.Equal(2, Boxes(Play("press 8")));
        // Lowering the count to 3 still keeps row 8, because that slot holds an item, and key 8
        // can still retrieve it.
        SetConfig("extraSlotsConfig", 3);

        string later = Play("wait 3");
        Assert.Contains("8 : Crowbar", later);
        Assert.Equal(1, Boxes(later));
        Assert.Contains("Retrieving virtual slot 5", Play("press 8"));
    }
}
