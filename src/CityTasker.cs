using TorleLix.Exceptions;
using System;
using System.Linq;

namespace TorleLix.Common
{
    public abstract class CityTasker : Tasker {
        protected CityTasker(Account a) : base(a) { }
        public Tavern Tavern => this.RefAccount.Tavern;

        public bool CanBuyBeer()
        {
            if (Tavern.MaxBeer <= Tavern.UsedBeer)
            { //No beer left for today
                return false;
            }
            // Mushrooms must strictly exceed MinMushrooms. Otherwise only a free first beer of the
            // day is possible.
            if (Settings.MinMushrooms < RefAccount.Mushrooms)
            { //beer can be afforded
                return true;
            }
            else
            {
                //check for a free beer
                Item belt = RefAccount.getItem(ItemType.Belt);
                return (belt != null && //belt has to be equipped
                    belt.Enchantment == Enchantment.ThirstyWanderer && //thirsty wanderer has to be the enchantment 
                    Tavern.UsedBeer == 0 && //there mustn't be any beer
                    RefAccount.Mushrooms > 0); //mushrooms have to be available to receive for a free beer
            }
        }

        /// <summary>
        /// Gets shortest time for a quest (in minutes)
        /// </summary>
        /// <returns></returns>
        public double ShortestQuestDuration()
        {
            // Duration is divided by 60. Example: 600 gives 10. First throws when there are no
            // quests.
            return Convert.ToDouble(Tavern.Quests.OrderBy(qu => qu.Duration).First().Duration) / 60.0;
        }

        /// <summary>
        /// Determines whether a quest can be started (due to the needed sand in the pit)
        /// </summary>
        /// <returns></returns>
        public bool CanStartQuest()
        {
            // CurrentALU is compared against the duration in minutes.
            return Tavern.CurrentALU >= ShortestQuestDuration();
        }

        /// <summary>
        /// Is the tavern finished
        /// </summary>
        /// <returns>"You are finished with the tavern if you don't have any beer left and cannot send a hero out to do a quest</returns>
        public bool IsTavernFinished()
        {
            // A null Expeditions counts as no active expedition.
            return !CanBuyBeer() && Tavern.Expeditions?.Active == null && !CanStartQuest();
        }
        /// <summary>
        /// Sicherheitsabfrage ob Rumimteir möglich ist
        /// </summary>
        /// <returns>Ja oder nein</returns>
        public bool IsTavernPossible() {
            // The time of day must be strictly after TavernQuestStart.
            bool FirstCondition = this.Settings.Tavern && DateTime.Now.TimeOfDay > Settings.TavernQuestStart;
            return FirstCondition && (RefAccount.BusyUntil < DateTime.Now || RefAccount.CurrentAction == ActionType.None);
        }
    }
}
