// Plays the game's part through the stand-in in stubs/TaleWorlds: loads the module, starts a campaign
// and deals with captives whose gear is the program's arguments (item names).
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

// Sets up the main hero and party, loads the module from the program's own folder and starts a
// campaign with it. It then holds three conversations with new captives and executes two more,
// once by the main hero and once by another hero, printing each one's state and finally the main
// party's inventory. All of them share one starter, one party and one set of items.
Hero.MainHero = new Hero();
PartyBase.MainParty = new PartyBase { LeaderHero = Hero.MainHero };
MBSubModuleBase module = GameHost.LoadModule(AppContext.BaseDirectory);
CampaignGameStarter starter = GameHost.StartGame(module, new Campaign());
// One new ItemObject is made per argument, and Captive puts them in slots from 0 up, so more than
// twelve names overrun the twelve-slot equipment and throw.
ItemObject[] items = args.Select(name => new ItemObject(name)).ToArray();

Hero Captive()
{
    var hero = new Hero { IsPrisoner = true };
    for (int i = 0; i < items.Length; i++)
    {
        hero.BattleEquipment[i] = new EquipmentElement(items[i]);
    }
    return hero;
}

void Show(string name, Hero hero) =>
    Console.WriteLine($"{name}: prisoner {hero.IsPrisoner}, dead {hero.IsDead}, relation {hero.RelationWithPlayer}");

void Talk(string name, string inputToken, string choice)
{
    Hero hero = Captive();
    var talk = new Conversation(starter, hero, inputToken);
    Console.WriteLine($"{name}, lines offered: {string.Join(" | ", talk.Options.Select(line => line.Text))}");
    Console.WriteLine($"Player: {choice}");
    Console.WriteLine($"{name}: {talk.Choose(choice)}");
    Show(name, hero);
}

Talk("Defeated lord", "defeated_lord_answer", "You can go. But naked!");
Talk("Prisoner", "prisoner_recruit_start_player", "I have changed my mind, you can go.");
Talk("Other prisoner", "prisoner_recruit_start_player", "You are free. But naked!");
Hero executed = Captive(), executedByOther = Captive();
KillCharacterAction.ApplyByExecution(executed, Hero.MainHero, true);
Show("Executed by the player", executed);
KillCharacterAction.ApplyByExecution(executedByOther, new Hero(), true);
Show("Executed by another hero", executedByOther);
// Every captive holds the same ItemObject instances, so an item taken from several of them appears
// once here, with the summed count.
foreach (var entry in PartyBase.MainParty.ItemRoster)
{
    Console.WriteLine($"Inventory: {entry.Key.Name} x{entry.Value}");
}
