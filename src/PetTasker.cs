using System;
using System.Collections.Generic;
using System.Linq;

namespace TorleLix.Common;

/// <summary>
/// Pet work of the loop: feeds the fruits of each habitat to the pet chosen by
/// Settings.PetFeedMode, and fights the pet arena enemy with a habitat not yet fought today.
/// </summary>
public class PetTasker(Account acc) : Tasker(acc, LogSource.Pet)
{
    private DateTime _nextRun = DateTime.MinValue;

    private PetCollection Pets => RefAccount.PetCollection;

    public void DoPets()
    {
        if (!Settings.PetsActive || DateTime.Now < _nextRun || Pets?.Pets == null)
            return;
        _nextRun = DateTime.Now.AddMinutesRandom(20, 40);
        if (Settings.PetFeedMode != PetFeedMode.None)
            Feed();
        if (Settings.PetFights)
            Fight();
    }

    private void Feed()
    {
        foreach (var element in Enum.GetValues<PetClass>().Where(e => e != PetClass.None))
        {
            for (var fruits = Pets.Fruits[element]; fruits > 0; fruits--)
            {
                var pet = ChoosePetToFeed(Pets.Pets.Where(p => p.Element == element && p.Level > 0).ToList());
                if (pet == null || !pet.FeedIt())
                    break;
            }
        }
    }

    /// <summary>The pet of one habitat that gets the next fruit, by Settings.PetFeedMode.</summary>
    private Pet ChoosePetToFeed(List<Pet> pets)
    {
        switch (Settings.PetFeedMode)
        {
            case PetFeedMode.HighestLevel:
                return pets.MaxBy(p => p.Level);
            case PetFeedMode.LowestLevel:
                return pets.MinBy(p => p.Level);
            case PetFeedMode.HighestIndex:
                return pets.MaxBy(p => p.Index);
            case PetFeedMode.PriorityList:
                var prio = Settings.PetFeedPriorityList ?? [];
                return pets.Where(p => prio.Contains(p.Index)).MinBy(p => prio.IndexOf(p.Index));
            default:
                return null;
        }
    }

    /// <summary>One pet arena fight per call, with the first habitat not fought today that has pets.</summary>
    private void Fight()
    {
        if (Pets.EnemyID <= 0 || DateTime.Now < Pets.NextFreeFight)
            return;
        var element = Enum.GetValues<PetClass>()
            .FirstOrDefault(e => e != PetClass.None && !Pets.FightsDone[e] && Pets.TopThreePets(e).Any());
        if (element == PetClass.None)
            return;
        var cmd = new PetPVPFightCommand(element, Pets.EnemyID);
        var response = RefAccount.Send(cmd);
        if (response.IsError)
            Warn("Pet fight failed: " + response.ErrorString);
        else if (response.FightResponse?.Reward != null)
            _ = new PetFightResponse(response.FightResponse.Reward, RefAccount, Pets.EnemyID.ToString(), cmd);
    }
}
