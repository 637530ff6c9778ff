using HarmonyLib;
using NorvoNia;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace BrileRa
{
    public class SubModule : MBSubModuleBase
    {
        private static readonly string ConfigFilePath;
        // The shipped settings' values stand until a readable settings file replaces them.
        public static Config Config { get; private set; } = new Config { ItemDropChance = 0.5f, RelationPenalty = 10 };

        static SubModule()
        {
            // The settings file is read from the folder holding this assembly, not the game's
            // working directory.
            ConfigFilePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "config.json");
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            // The behaviour is added for campaign games alone; other game types get no dialog
            // lines.
            if (game.GameType is Campaign)
            {
                ((CampaignGameStarter)gameStarterObject).AddBehavior(new MakeTheLordNakedBehaviour());
            }
        }

        private void LoadConfig()
        {
            if (File.Exists(ConfigFilePath))
            {
                try
                {
                    // Any read or parse failure is swallowed, and an empty file reads as null,
                    // leaving Config at its previous value.
                    Config = JsonConvert.DeserializeObject<Config>(File.ReadAllText(ConfigFilePath)) ?? Config;
                }
                catch
                {
                }
            }
        }

        protected override void OnSubModuleLoad()
        {
            // Settings are loaded before patching so the execution postfix and dialogs see them
            // from the start.
            LoadConfig();

            var harmony = new Harmony("torvazo.training");
            // Applies every Harmony-attributed class in this assembly, including the execution
            // postfix.
            harmony.PatchAll();
        }
    }
}
