/*
 * Holds the configured music tracks and yields them either in stored order or sorted by ascending
 * priority. TracksByPriority sorts a copy, so the tracks array itself keeps its order.
 */
using System.Collections.Generic;

    public class SoundTrackCollection
    {
        public SoundTrack[] tracks;

        public IEnumerable<SoundTrack> Tracks()
        {
            foreach (var track in tracks)
            {
                yield return track;
            }
        }

        public IEnumerable<SoundTrack> TracksByPriority()
        {
            var queue = new List<SoundTrack>(tracks);
            queue.Sort(new SoundTrackComparer());
            foreach (var track in queue)
            {
                yield return track;
            }
        }

        public class SoundTrack
        {
            public string playlist;
            public string name;
            public string url;
            public int priority;
            public int version;
        }

        class SoundTrackComparer : IComparer<SoundTrack>
        {
            /// <summary>
            /// Orders by priority only, lower values first. Equal priorities compare as 0, and
            /// List.Sort is not stable, so such tracks may come out in any order.
            /// </summary>
            public int Compare(SoundTrack x, SoundTrack y)
            {
                if (x.priority > y.priority)
                {
                    return 1;
                }
                if (x.priority < y.priority)
                {
                    return -1;
                }
                return 0;
            }
        }
    }
