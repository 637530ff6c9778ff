/*
 * A Harmony postfix on KillCharacterAction.ApplyByExecution lets the player loot an executed hero.
 * After an execution carried out by the main party's leader, each equipped item of the victim is
 * rolled against the configured drop chance, and the winners are added to the main party's roster.
 */
using HarmonyLib;
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;

namespace BrileRa
{
    [HarmonyPatch(typeof(KillCharacterAction))]
    [HarmonyPatch("ApplyByExecution")]
    static class PreExecution
    {
        static void Postfix(Hero victim, Hero executer, bool showNotification)
        {
            // Executions by anyone else are ignored, and the comparison uses hero Ids.
            if (executer.Id == PartyBase.MainParty.LeaderHero.Id)
            {
                // Steal random items based on the chance in the config
                Random rand = new Random();

                for (int i = 0; i < 12; i++)
                {
                    EquipmentElement slot = victim.BattleEquipment[i];

                    if (slot.Item != null)
                    {
                        // Uses the same roll as the naked release, 0.00 to 0.99 against
                        // ItemDropChance.
                        if (rand.Next(100) / 100d < SubModule.Config.ItemDropChance)
                        {
                            PartyBase.MainParty.ItemRoster.AddToCounts(slot.Item, 1, true);
                            InformationManager.DisplayMessage(new InformationMessage(string.Format("{0} stolen!", slot.Item.Name)));
                        }
                    }
                }
            }
        }
    }
}
