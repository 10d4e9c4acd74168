/*
 * Defines the combinable set of events to simulate and maps an event number string to the flags it
 * switches on.
 */
namespace TorleLix.Common
{
    /// <summary>
    /// Events that will be chosen to be simulated
    /// </summary>
    /// <remarks>flags enumeration needed</remarks>
    [Flags]
    public enum Event
    {
        None = 0,
        ExperienceEvent = 0x1,
        EpicEvent = 0x02,
        GoldEvent = 0x04,
        MushroomEvent = 0x08,
        Beerfest = 0x10,
        GoldRush = 0x20,
    }

    public class EventUtils
    {
        /// <summary>
        /// "9" gives the four main events plus Beerfest; "5" to "8" and "10" to "17" give the four
        /// main events; any other string, including null, gives None, and no number ever yields
        /// GoldRush.
        /// </summary>
        public static Event fromNr(string eventNr)
        {
            return eventNr switch
            {
                "0" => Event.None,
                "1" => Event.ExperienceEvent,
                "2" => Event.EpicEvent,
                "3" => Event.GoldEvent,
                "4" => Event.MushroomEvent,
                "9" => Event.ExperienceEvent | Event.EpicEvent | Event.GoldEvent | Event.MushroomEvent | Event.Beerfest,
                "16" or "17" or "10" or "11" or "12" or "13" or "14" or "15" or "5" or "6" or "7" or "8" => 
                    Event.ExperienceEvent | Event.EpicEvent | Event.GoldEvent | Event.MushroomEvent,
                _ => Event.None
            };
        }
    }
}
