/*
 * Builds a static map from track number to resource id. The map always holds three base tracks,
 * plus three more for each song pack the store inventory shows as owned, or all nine when the
 * all-packs item is owned. Init must run before GetTracks is useful, and again after purchases.
 * The Instance object holds no state of its own.
 */
using Soomla.Store;
using System.Collections.Generic;

namespace Core
{
    public class TrackList
    {
        private static TrackList s_instance;

        public static TrackList Instance
        {
            get { return s_instance ?? (s_instance = new TrackList()); }
        }

        private static Dictionary<int, string> s_tracks = new Dictionary<int, string>();

        public static Dictionary<int, string> GetTracks()
        {
            return s_tracks;
        }

        public static void Init()
        {
            // Clearing first lets Init run again; without it, Dictionary.Add would throw on the
            // repeated keys.
            s_tracks.Clear();
            bool ownsAllPacks = StoreInventory.GetItemBalance("songsAllPack") > 0;
            // Numbers stay contiguous because they count up from 3 over owned packs only: owning
            // just pack 2 puts Track08, Track09 and Track010 at keys 4, 5 and 6.
            int num = 3;
            s_tracks.Add(1, "Track01");
            s_tracks.Add(2, "Track02");
            s_tracks.Add(3, "Track03");
            if (ownsAllPacks || StoreInventory.GetItemBalance("songsPack1") > 0)
            {
                num++;
                AddTrack(num, "Track04");
                num++;
                AddTrack(num, "Track05");
                num++;
                AddTrack(num, "Track06");
            }
            if (ownsAllPacks || StoreInventory.GetItemBalance("songsPack2") > 0)
            {
                num++;
                AddTrack(num, "Track08");
                num++;
                AddTrack(num, "Track09");
                num++;
				AddTrack(num, "Track010");
			}
			if (ownsAllPacks || StoreInventory.GetItemBalance("songsPack3") > 0)
			{
				num++;
				AddTrack(num, "Track011");
				num++;
				AddTrack(num, "Track012");
				num++;
				AddTrack(num, "Track013");
			}
		}

        private static void AddTrack(int number, string id)
        {
            s_tracks.Add(number, id);
        }
    }
}
