/*
 * Drives the module through the stub host with xUnit and checks its config loading, Harmony patch,
 * behaviour registration, conversation lines, and the loot, release, relation and death outcomes.
 * The static constructor loads the module twice. The first load reads an empty config.json so that
 * the fallback values can be captured. Then the patches under the id torvazo.training are removed,
 * and the second load reads a config with drop chance 1 and penalty 7, after console output is
 * redirected and a main hero and party are set up; a campaign is then started. Every test shares
 * that starter, party inventory and output, and builds captives whose gear sits in chosen slots.
 */
using System;
using System.IO;
using System.Linq;
using BrileRa;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

// The module is loaded once, as in the game; its Harmony patch and listeners last for the process.
public class JobTests
{
    /// <summary>
    /// Collects everything written to the console after the redirect, including the messages the
    /// stub's DisplayMessage prints. Tests search it or compare its length.
    /// </summary>
    private static readonly StringWriter Output = new StringWriter();
    private static readonly MBSubModuleBase Module;
    private static readonly CampaignGameStarter Starter;
    private static readonly ItemRoster Inventory;
    private static readonly NorvoNia.Config ConfigAfterEmptyFile;

    static JobTests()
    {
        string folder = Path.GetDirectoryName(typeof(SubModule).Assembly.Location);
        string config = Path.Combine(folder, "config.json");
        File.WriteAllText(config, "");
        GameHost.LoadModule(folder);
        // Taken before the second load reads the rewritten file; the test on it expects the values
        // used when the file cannot be parsed.
        ConfigAfterEmptyFile = SubModule.Config;
        new Harmony("torvazo.training").UnpatchAll("torvazo.training");
        File.WriteAllText(config, "{ \"itemDropChance\": 1, \"relationPenalty\": 7 }");
        Console.SetOut(Output);
        Hero.MainHero = new Hero();
        PartyBase.MainParty = new PartyBase { LeaderHero = Hero.MainHero };
        Inventory = PartyBase.MainParty.ItemRoster;
        Module = GameHost.LoadModule(folder);
        Starter = GameHost.StartGame(Module, new Campaign());
    }

    private static Hero Captive(params int[] slots)
    {
        var hero = new Hero { IsPrisoner = true };
        foreach (int slot in slots)
        {
            // Each slot gets a new ItemObject, which has no equality of its own. Inventory keys
            // are therefore per captive, and their counts start from zero even though the roster
            // is shared.
            hero.BattleEquipment[slot] = new EquipmentElement(new ItemObject("Item" + slot));
        }
        return hero;
    }

    [Fact]
    public void Load_reads_config_and_patches_execution()
    {
        Assert.Equal(1f, SubModule.Config.ItemDropChance);
        Assert.Equal(7, SubModule.Config.RelationPenalty);
        Assert.NotEmpty(Harmony.GetPatchInfo(typeof(KillCharacterAction).GetMethod("ApplyByExecution")).Postfixes);
    }

    [Fact]
    public void Load_with_unreadable_config_keeps_shipped_values()
    {
        Assert.Equal(0.5f, ConfigAfterEmptyFile.ItemDropChance);
        Assert.Equal(10, ConfigAfterEmptyFile.RelationPenalty);
    }

    [Fact]
    public void Campaign_start_adds_behaviour_and_its_lines()
    {
        Assert.IsType<MakeTheLordNakedBehaviour>(Assert.Single(Starter.Behaviors));
        Assert.Equal(7, Starter.Lines.Count);
    }

    [Fact]
    public void Other_game_type_gets_no_behaviour()
    {
        // Only Behaviors is checked. StartGame still invokes the static session-launched event,
        // which runs the listeners added at the first start, now with this new starter.
        Assert.Empty(GameHost.StartGame(Module, new GameType()).Behaviors);
    }

    [Fact]
    public void Defeated_lord_released_naked()
    {
        Hero lord = Captive(0, 11);
        var talk = new Conversation(Starter, lord, "defeated_lord_answer");

        Assert.Equal("You can go. But naked!", Assert.Single(talk.Options).Text);
        Assert.Equal("I will take my revenge!", talk.Choose("You can go. But naked!"));
        // With itemDropChance 1 from the test config, every filled slot is expected to be taken,
        // each exactly once.
        Assert.Equal(1, Inventory[lord.BattleEquipment[0].Item]);
        Assert.Equal(1, Inventory[lord.BattleEquipment[11].Item]);
        Assert.Contains("Item11 stolen!", Output.ToString());
        Assert.False(lord.IsPrisoner);
        // Minus 7 is the relationPenalty written to the test config.
        Assert.Equal(-7, lord.RelationWithPlayer);
    }

    [Theory]
    [InlineData(false, false, "talk_lord_defeat_to_lord_release_naked")]
    [InlineData(true, false, "talk_lord_defeat_to_lord_release_noncom_naked")]
    [InlineData(true, true, "talk_lord_defeat_to_lord_release_naked")]
    public void Defeated_lord_line_follows_role(bool noncombatant, bool leadsMinorClan, string lineId)
    {
        // A noncombatant gets the noncombatant line only when its clan is a map faction. A minor
        // clan's leader and a fighter both get the plain line.
        var lord = new Hero { Noncombatant = noncombatant };
        lord.Clan = new Clan { IsMapFaction = !leadsMinorClan, Leader = lord };

        Assert.Equal(lineId, Assert.Single(new Conversation(Starter, lord, "defeated_lord_answer").Options).Id);
    }

    [Fact]
    public void Prisoner_released()
    {
        Hero prisoner = Captive(0);
        var talk = new Conversation(Starter, prisoner, "prisoner_recruit_start_player");

        Assert.Equal(new[] { "I have changed my mind, you can go.", "You are free. But naked!" }, talk.Options.Select(line => line.Text));
        Assert.Equal("str_prisoner_released", talk.Choose("I have changed my mind, you can go."));
        Assert.False(prisoner.IsPrisoner);
        Assert.Equal(4, prisoner.RelationWithPlayer);
        Assert.False(Inventory.ContainsKey(prisoner.BattleEquipment[0].Item));
    }

    [Fact]
    public void Prisoner_released_naked()
    {
        Hero prisoner = Captive(5);

        Assert.Equal("I will take my revenge!", new Conversation(Starter, prisoner, "prisoner_recruit_start_player").Choose("You are free. But naked!"));
        Assert.Equal(1, Inventory[prisoner.BattleEquipment[5].Item]);
        Assert.False(prisoner.IsPrisoner);
        Assert.Equal(-7, prisoner.RelationWithPlayer);
    }

    [Fact]
    public void Hero_without_gear_yields_nothing()
    {
        // xUnit runs the tests of one class one at a time, so these totals change only through the
        // call below.
        int items = Inventory.Values.Sum(), written = Output.ToString().Length;

        new Conversation(Starter, Captive(), "prisoner_recruit_start_player").Choose("You are free. But naked!");

        Assert.Equal(items, Inventory.Values.Sum());
        Assert.Equal(written, Output.ToString().Length);
    }

    [Fact]
    public void Execution_by_player_loots_victim()
    {
        Hero victim = Captive(11);

        KillCharacterAction.ApplyByExecution(victim, Hero.MainHero, true);

        Assert.True(victim.IsDead);
        Assert.Equal(1, Inventory[victim.BattleEquipment[11].Item]);
    }

    [Fact]
    public void Execution_by_other_hero_takes_nothing()
    {
        Hero victim = Captive(2);

        KillCharacterAction.ApplyByExecution(victim, new Hero(), true);

        Assert.True(victim.IsDead);
        Assert.False(Inventory.ContainsKey(victim.BattleEquipment[2].Item));
    }
}
