// Stand-in for the game's TaleWorlds assemblies, which cannot be had here. It holds only the types and
// members the module calls, written from those calls, and a small host (GameHost, Conversation) that
// plays the game's part: it loads a module, starts a campaign and runs a conversation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;

namespace TaleWorlds.Core
{
    public class Game
    {
        public GameType GameType { get; set; }
    }

    public class GameType
    {
    }

    public interface IGameStarter
    {
    }

    public class ItemObject
    {
        public ItemObject(string name) { Name = name; }
        public string Name { get; }
    }

    public struct EquipmentElement
    {
        public EquipmentElement(ItemObject item) { Item = item; }
        public ItemObject Item { get; }
    }

    public class Equipment
    {
        private readonly EquipmentElement[] _slots = new EquipmentElement[12];

        public EquipmentElement this[int index]
        {
            get => _slots[index];
            set => _slots[index] = value;
        }
    }

    public class ItemRoster : Dictionary<ItemObject, int>
    {
        public void AddToCounts(ItemObject item, int number, bool removeDepleted)
        {
            TryGetValue(item, out int count);
            this[item] = count + number;
        }
    }

    public class InformationMessage
    {
        public InformationMessage(string information) { Information = information; }
        public string Information { get; }
    }

    public static class InformationManager
    {
        /// <summary>
        /// This stub writes the text to the console, where the game shows it in its on-screen
        /// message log instead.
        /// </summary>
        public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message.Information);
    }
}

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad() { }
        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject) { }
    }

    /// <summary>The game's part: loads a module from its SubModule.xml and starts a game.</summary>
    public static class GameHost
    {
        public static MBSubModuleBase LoadModule(string folder)
        {
            XElement subModule = XDocument.Load(Path.Combine(folder, "SubModule.xml")).Descendants("SubModule").First();
            string dll = Path.GetFileNameWithoutExtension(subModule.Element("DLLName").Attribute("value").Value);
            Type type = Type.GetType(subModule.Element("SubModuleClassType").Attribute("value").Value + ", " + dll, true);
            var module = (MBSubModuleBase)Activator.CreateInstance(type);
            module.OnSubModuleLoad();
            return module;
        }

        public static CampaignGameStarter StartGame(MBSubModuleBase module, GameType gameType)
        {
            var starter = new CampaignGameStarter();
            module.OnGameStart(new Game { GameType = gameType }, starter);
            foreach (CampaignBehaviorBase behavior in starter.Behaviors)
            {
                behavior.RegisterEvents();
            }
            CampaignEvents.OnSessionLaunchedEvent.Invoke(starter);
            return starter;
        }
    }
}

namespace TaleWorlds.CampaignSystem
{
    public class Campaign : GameType
    {
    }

    public interface IDataStore
    {
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();
        public abstract void SyncData(IDataStore dataStore);
    }

    public class CampaignEvent<T>
    {
        private readonly List<Action<T>> _listeners = new List<Action<T>>();

        /// <summary>
        /// This stub drops the owner, where the game keeps it with the listener so that an owner's
        /// listeners can later be removed.
        /// </summary>
        public void AddNonSerializedListener(object owner, Action<T> action) => _listeners.Add(action);

        internal void Invoke(T argument) => _listeners.ForEach(listener => listener(argument));
    }

    public static class CampaignEvents
    {
        public static CampaignEvent<CampaignGameStarter> OnSessionLaunchedEvent { get; } = new CampaignEvent<CampaignGameStarter>();
    }

    public class ConversationSentence
    {
        public delegate bool OnConditionDelegate();
        public delegate void OnConsequenceDelegate();

        public string Id, InputToken, OutputToken, Text;
        public bool IsPlayer;
        public OnConditionDelegate Condition;
        public OnConsequenceDelegate Consequence;

        internal bool Passes(string inputToken, bool isPlayer) => InputToken == inputToken && IsPlayer == isPlayer && (Condition == null || Condition());
    }

    public class CampaignGameStarter : IGameStarter
    {
        public List<CampaignBehaviorBase> Behaviors { get; } = new List<CampaignBehaviorBase>();
        public List<ConversationSentence> Lines { get; } = new List<ConversationSentence>();

        public void AddBehavior(CampaignBehaviorBase behavior) => Behaviors.Add(behavior);

        public void AddPlayerLine(string id, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate condition, ConversationSentence.OnConsequenceDelegate consequence) =>
            Lines.Add(new ConversationSentence { Id = id, InputToken = inputToken, OutputToken = outputToken, Text = text, IsPlayer = true, Condition = condition, Consequence = consequence });

        public void AddDialogLine(string id, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate condition, ConversationSentence.OnConsequenceDelegate consequence) =>
            Lines.Add(new ConversationSentence { Id = id, InputToken = inputToken, OutputToken = outputToken, Text = text, Condition = condition, Consequence = consequence });
    }

    /// <summary>The game's part: a conversation with one hero, from the player lines at an input token.</summary>
    public class Conversation
    {
        private readonly CampaignGameStarter _starter;
        private readonly string _inputToken;

        public Conversation(CampaignGameStarter starter, Hero hero, string inputToken)
        {
            _starter = starter;
            _inputToken = inputToken;
            Hero.OneToOneConversationHero = hero;
        }

        public List<ConversationSentence> Options => _starter.Lines.Where(line => line.Passes(_inputToken, true)).ToList();

        /// <summary>Says the offered player line with this text and returns the answer, tokens filled in.</summary>
        public string Choose(string text)
        {
            ConversationSentence choice = Options.First(line => line.Text == text);
            choice.Consequence?.Invoke();
            ConversationSentence answer = _starter.Lines.First(line => line.Passes(choice.OutputToken, false));
            answer.Consequence?.Invoke();
            return Helpers.DialogHelper.Fill(answer.Text);
        }
    }

    public class Clan
    {
        public bool IsMapFaction { get; set; }
        public Hero Leader { get; set; }
    }

    public class Hero
    {
        public static Hero MainHero { get; set; }
        public static Hero OneToOneConversationHero { get; set; }

        public Guid Id { get; } = Guid.NewGuid();
        public Clan Clan { get; set; }
        public bool Noncombatant { get; set; }
        public Equipment BattleEquipment { get; } = new Equipment();
        public bool IsPrisoner { get; set; }
        public bool IsDead { get; set; }
        public int RelationWithPlayer { get; set; }
    }

    public class CharacterObject
    {
        public static CharacterObject OneToOneConversationCharacter => new CharacterObject { HeroObject = Hero.OneToOneConversationHero };

        public Hero HeroObject { get; private set; }
    }

    public class PartyBase
    {
        public static PartyBase MainParty { get; set; }

        public Hero LeaderHero { get; set; }
        public ItemRoster ItemRoster { get; } = new ItemRoster();
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class EndCaptivityAction
    {
        /// <summary>
        /// Both release actions only clear IsPrisoner in this stub, where the game's actions also
        /// take the hero out of the captor party's prisoners.
        /// </summary>
        public static void ApplyByReleasedFromPartyScreen(Hero prisoner) => prisoner.IsPrisoner = false;

        public static void ApplyByReleasedAfterBattle(Hero prisoner, Hero releaser, Hero captor) => prisoner.IsPrisoner = false;
    }

    public static class ChangeRelationAction
    {
        /// <summary>
        /// This stub ignores both flags, where the game can pass the change on to the hero's
        /// relatives and show a notification.
        /// </summary>
        public static void ApplyPlayerRelation(Hero hero, int relation, bool affectRelatives, bool showQuickNotification) => hero.RelationWithPlayer += relation;
    }

    /// <summary>
    /// Execution only marks the victim dead in this stub, where the game's action also runs its
    /// full death handling and shows a notification when asked.
    /// </summary>
    public static class KillCharacterAction
    {
        // Kept out of line so that a Harmony patch on it takes effect at every call.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ApplyByExecution(Hero victim, Hero executer, bool showNotification) => victim.IsDead = true;
    }
}

namespace Helpers
{
    public static class DialogHelper
    {
        // The stand-in has none of the game's texts, so a variable holds the string id it is set to.
        private static readonly Dictionary<string, string> Variables = new Dictionary<string, string>();

        public static void SetDialogString(string name, string stringId) => Variables[name] = stringId;

        internal static string Fill(string text) =>
            Regex.Replace(text, @"\{(\w+)\}", match => Variables.TryGetValue(match.Groups[1].Value, out string value) ? value : match.Value);
    }
}
