/*
 * Tracks one underworld resource and gathers it. CurrentInStore estimates the amount a building
 * holds now by adding hourly production since the underworld's resource timestamp to InBuilding.
 * FinishDate uses that estimate to work out the time until the building is full. Gather checks the
 * storage and gold caps, finds the building that produces this resource and sends the gather
 * command. The amounts are set from outside through the property setters, and the estimates need
 * Underworld.Account and its server time difference.
 */
using System;
using System.Linq;
using System.Resources;

namespace TorleLix.Common
{
    /// <summary>
    /// Resource for an underworld building.
    /// </summary>
    public class UnderworldResource
    {
        private static readonly ResourceManager rm = Properties.Resources.ResourceManager;

        public UnderworldResource(UnderworldResourceType type, Underworld underworld)
        {
            Underworld = underworld;
            ItemType = type;
        }
        
        public Underworld Underworld { get; set; }

        public UnderworldResourceType ItemType { get; set; }

        public long Saved { get; set; }

        public long MaxSave { get; set; }

        public long MaxSaveNext { get; set; }

        public long InBuilding { get; set; }

        public long MaxInBuilding { get; set; }

        public long PerHour { get; set; }
        
        public double CurrentInStore
        {
            get
            {
                // Server-adjusted current Unix time minus the timestamp plus 3 seconds, in hours.
                // For example, timestamp 1000 and now 8203 give (8203 - 1003) / 3600 = 2 hours. A
                // negative result is clamped to 0.
                double hours = ((double)SFTools.TimeReturnDateUtcToUnix(DateTime.Now.Subtract(Underworld.Account.Server.TimeDiff)) - (Underworld.RessourceTimeStamp + 3)) / 60 / 60;
                if (hours < 0)
                    hours = 0;
                // The estimate is capped at MaxInBuilding. Example: InBuilding 100, PerHour 400, 1.5 h
                // elapsed gives 700, or MaxInBuilding if that is lower.
                double inStore = InBuilding + hours * PerHour;
                if (inStore > MaxInBuilding)
                    inStore = MaxInBuilding;
                return inStore;
            }
        }

        public TimeSpan FinishDate
        {
            get
            {
                // Remaining space is clamped at 0 so a full building never gives a negative time.
                double capacity = MaxInBuilding - CurrentInStore;
                if (capacity < 0)
                    capacity = 0;
                // A PerHour of 3600 gives 1 per second. A rate of zero returns a zero span, which
                // also avoids dividing by zero.
                double perSecond = PerHour / 60d / 60d;
                if (perSecond == 0)
                    return TimeSpan.FromSeconds(0);
                return TimeSpan.FromSeconds(capacity / perSecond).Subtract(Underworld.Account.Server.TimeDiff);
            }
        }

        public void Gather()
        {
            // The full-storage check applies to every resource except Gold and ALU. It logs a
            // warning and gathers nothing.
            if(Saved >= MaxSave && ItemType != UnderworldResourceType.Gold && ItemType != UnderworldResourceType.ALU)
            {
                Underworld.Account.Log.writeLog(
                    string.Format(TorleLix.Properties.Resources.FortressStorageFull, rm.GetString("Underworld" + ItemType)), LogWeight.Warn, LogSource.Underworld);
                return;
            }

            // Gold is blocked once the account's gold reaches the server's maximum.
            if (ItemType == UnderworldResourceType.Gold && Underworld.Account.Gold >= Underworld.Account.Server.GetMaxGold())
            {
                Underworld.Account.Log.writeLog(
                    TorleLix.Properties.Resources.UnderworldGoldCapReached, LogWeight.Warn, LogSource.Underworld);
                return;
            }

            // ALU with nothing stored returns early, which also ends the repeated gathering below.
            if (ItemType == UnderworldResourceType.ALU && CurrentInStore == 0)
                return;

            // First throws InvalidOperationException if no building produces this resource.
            UnderworldBuilding building =
                Underworld.Buildings.Values.First(b => b.BuildingType.ProducedResource() == ItemType);

            // Gathering needs a built building that is not being upgraded. Gold is the exception:
            // it is still gathered during an upgrade once the GoldPit is at level 25 or higher.
            if (
                building.Level > 0 &&  
                (
                   Underworld.BuildingUpgrade == UnderworldBuildingType.None || 
                   Underworld.BuildingUpgrade != building.BuildingType ||
                   ItemType == UnderworldResourceType.Gold && Underworld.Buildings[UnderworldBuildingType.GoldPit].Level >= 25
                )
               )
            {
                // Convert.ToInt64 rounds the estimate to the nearest whole number. Souls are
                // limited by the free storage: MaxSave 500, Saved 450 and a quantity of 80 give
                // 50. Other resources are divided by 100, so 12345 gives 123.
                long gatheredQuantity = Convert.ToInt64(CurrentInStore);

                        //Calculate souls gathered, that are not compatible with others items
                long gatheredAmount = (ItemType == UnderworldResourceType.Souls) ? 
                              Math.Min(MaxSave - Saved, gatheredQuantity) : 
                              gatheredQuantity / 100;
                
                Response gatherResponse = Underworld.Account.Send(new UnderworldGatherCommand(ItemType));

                // For ALU, the logged amount is the estimate before sending minus CurrentInStore
                // read again after the command.
                if (ItemType == UnderworldResourceType.ALU)
                    gatheredAmount = gatheredQuantity - (int)CurrentInStore;


                Underworld.Account.Log.writeLog(
                    string.Format(TorleLix.Properties.Resources.Gathered, gatheredAmount.Pretty(), rm.GetString("Underworld" + ItemType)), LogWeight.Info, LogSource.Underworld);

                // ALU keeps gathering recursively while an amount remains and the server reports
                // no error.
                if (ItemType == UnderworldResourceType.ALU && CurrentInStore > 0 && !gatherResponse.IsError)
                    Gather();
            }
        }

    }
}
