/*
 * Defines a serializable word entry that carries a hint, sound link, category, level and win or
 * penalty flags, plus an event-argument class for reporting score, penalty and level-lock state.
 */
using System;

namespace Guzzles
{
    [Serializable()]
    public class GameItem
    {
            public string word;
            public int curLevel;

            public string hintOrQuestion = "";
            public string soundLink = "";

            public bool penalized;
            public bool isWinner;

            public string Category = "default";
        public GameItem()
        {
        }

        /// <summary>
        /// Only non-blank hints are scanned for the escape. A null or whitespace hint is stored
        /// unchanged and replaces the empty-string default.
        /// </summary>
        public GameItem(string wrd, string hint, string sLink, string cat)
        {
            word = wrd;
            //replace any \# with \n for newline character
            if (!string.IsNullOrWhiteSpace(hint))
            {
                if (hint.Contains("\\#"))
                {
                    hint = hint.Replace("\\#", "\\n");
                }
            }
            hintOrQuestion = hint;
            soundLink = sLink;
            Category = cat; 
        }

        /// <summary>
        /// Falls back to "[GameItem]" when word is null, so a display of the item still shows text.
        /// </summary>
        public override string ToString()
        {
            if (word != null)
            {
                return word;
            }
            return "[GameItem]";
        }
    }

    public class GameEventArg : EventArgs
    {
        public long score;
        public long totalScore;
        public bool levelComplete ;
        public int penaltyPoint;
        /// <summary>
        /// New event arguments start at level 1 with the level locked.
        /// </summary>
        public int curLevel = 1;
        public bool levelLocked = true;
    }
}
