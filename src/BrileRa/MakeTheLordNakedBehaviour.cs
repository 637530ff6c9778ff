/*
 * Adds dialog choices that let the player free a defeated lord or a prisoner "naked", and carries
 * out that release. When the session launches, the behaviour registers player and NPC lines that
 * are chained by their input and output tokens. Two condition methods decide which of two
 * identical "naked" lines appears, and every naked choice shares one consequence. That consequence
 * rolls each equipment slot against the configured drop chance, puts the winning items into the
 * main party's roster, releases the hero and lowers the player's relation with them by the
 * configured penalty.
 */
using Helpers;
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;

namespace BrileRa
{
    public class MakeTheLordNakedBehaviour : CampaignBehaviorBase
    {
        /// <summary>
        /// Each player line's output token is the input token of an NPC line, so picking a player
        /// line leads to that NPC reply, and close_window then ends the conversation.
        /// </summary>
        private void AddFreePrisonerNakedDialogOption(CampaignGameStarter campaignGameStarter)
        {
            campaignGameStarter.AddPlayerLine(
                "talk_lord_defeat_to_lord_release_naked", // id
                "defeated_lord_answer", // input token
                "defeat_lord_answer_3", // output token
                "You can go. But naked!", // text
                conversation_talk_lord_release_combatant_naked_on_condition, // Conditions
                conversation_talk_lord_freed_to_lord_release_naked_on_consequence // consequence
            );
            campaignGameStarter.AddPlayerLine(
                "talk_lord_defeat_to_lord_release_noncom_naked", // id
                "defeated_lord_answer", // input token
                "defeat_lord_answer_3", // output token
                "You can go. But naked!", // text
                conversation_talk_lord_release_noncombatant_naked_on_condition, // Conditions
                conversation_talk_lord_freed_to_lord_release_naked_on_consequence // consequence
            );
            campaignGameStarter.AddDialogLine(
                "talk_defeated_lord_release_naked_return",
                "defeat_lord_answer_3",
                "close_window",
                "I will take my revenge!",
                null, // Conditions
                null // consequence
            );
            // The plain release consequence sets DEFEAT_LORD_ANSWER, which is the text the
            // matching NPC reply registered below shows.
            campaignGameStarter.AddPlayerLine(
                "conversation_prisoner_chat_player_release", // id
                "prisoner_recruit_start_player", // input token
                "prisoner_recruit_start_response_release", // output token
                "I have changed my mind, you can go.", // text
                null,
                prisoner_recruit_start_response_release_on_consequence // consequence
            );
            campaignGameStarter.AddPlayerLine(
                "conversation_prisoner_chat_player_release_naked", // id
                "prisoner_recruit_start_player", // input token
                "prisoner_recruit_start_response_release_naked", // output token
                "You are free. But naked!", // text
                null, // Conditions
                conversation_talk_lord_freed_to_lord_release_naked_on_consequence // consequence
            );
            campaignGameStarter.AddDialogLine(
                "conversation_prisoner_chat_response",
                "prisoner_recruit_start_response_release",
                "close_window",
                "{DEFEAT_LORD_ANSWER}",
                null, // Conditions
                null // consequence
            );
            campaignGameStarter.AddDialogLine(
                "conversation_prisoner_chat_response",
                "prisoner_recruit_start_response_release_naked",
                "close_window",
                "I will take my revenge!",
                null, // Conditions
                null // consequence
            );
        }

        /// <summary>
        /// For any hero, exactly one of this check and the combatant check below is true. The
        /// leader of a clan that is not a map faction goes to the combatant line, and everyone else
        /// is split on Noncombatant. A null Clan skips the leader test.
        /// </summary>
        public Boolean conversation_talk_lord_release_noncombatant_naked_on_condition()
        {
            if (Hero.OneToOneConversationHero.Clan != null)
            {
                if (!Hero.OneToOneConversationHero.Clan.IsMapFaction && Hero.OneToOneConversationHero.Clan.Leader == Hero.OneToOneConversationHero)
                {
                    return false;
                }
            }
            return (Hero.OneToOneConversationHero.Noncombatant);
        }

        /// <summary>
        /// Mirrors the check above, returning true wherever that one returns false.
        /// </summary>
        public Boolean conversation_talk_lord_release_combatant_naked_on_condition()
        {
            if (Hero.OneToOneConversationHero.Clan != null)
            {
                if (!Hero.OneToOneConversationHero.Clan.IsMapFaction && Hero.OneToOneConversationHero.Clan.Leader == Hero.OneToOneConversationHero)
                {
                    return true;
                }
            }
            return (!Hero.OneToOneConversationHero.Noncombatant);
        }

        public void prisoner_recruit_start_response_release_on_consequence()
        {
            EndCaptivityAction.ApplyByReleasedFromPartyScreen(Hero.OneToOneConversationHero);
            // A plain release raises relation by 4, while the naked release lowers it by the
            // configured penalty instead.
            ChangeRelationAction.ApplyPlayerRelation(CharacterObject.OneToOneConversationCharacter.HeroObject, 4, true, true);
            DialogHelper.SetDialogString("DEFEAT_LORD_ANSWER", "str_prisoner_released");
        }

        public void conversation_talk_lord_freed_to_lord_release_naked_on_consequence()
        {
            // Steal random items based on the chance in the config
            Random rand = new Random();

            // Reads BattleEquipment indices 0 to 11, and empty slots are skipped.
            for (int i = 0; i < 12; i++)
            {
                EquipmentElement slot = Hero.OneToOneConversationHero.BattleEquipment[i];

                if (slot.Item != null)
                {
                    // rand.Next(100) yields 0 to 99, so the roll runs from 0.00 to 0.99. With
                    // ItemDropChance 0.5, rolls 0 to 49 pass, a 50% chance per item. A chance of 0
                    // never passes, and 1 or more always does.
                    if (rand.Next(100) / 100d < SubModule.Config.ItemDropChance)
                    {
                        // Adds one of the rolled item to the main party's roster and reports it by
                        // name.
                        PartyBase.MainParty.ItemRoster.AddToCounts(slot.Item, 1, true);
                        InformationManager.DisplayMessage(new InformationMessage(slot.Item.Name.ToString() + " stolen!"));
                    }
                }
            }

            EndCaptivityAction.ApplyByReleasedAfterBattle(Hero.OneToOneConversationHero, Hero.MainHero, Hero.MainHero);
            // With RelationPenalty 10 the change is -10, and a negative penalty in the config
            // would raise relation instead.
            ChangeRelationAction.ApplyPlayerRelation(CharacterObject.OneToOneConversationCharacter.HeroObject, -1 * SubModule.Config.RelationPenalty, true, true);
        }

        private void OnSessionLaunched(CampaignGameStarter campaignGameStarter)
        {
            AddFreePrisonerNakedDialogOption(campaignGameStarter);
        }

        /// <summary>
        /// The listener is non-serialized, so it is not saved and must be added by each
        /// RegisterEvents call.
        /// </summary>
        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, OnSessionLaunched);
        }
        /// <summary>
        /// Nothing is written to saves, since the behaviour keeps no state of its own.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }
    }
}
