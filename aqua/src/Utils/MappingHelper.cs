/*
 * Scores string similarity as a Dice coefficient over sets of two-character substrings, scaled to
 * integers up to MAX_SCORE, and uses that score for fuzzy lookup. Each public method extracts
 * bigram sets once per string and passes them to the private CalculateScore overload, which checks
 * exact and case-insensitive equality before doing any bigram math. AutoMap pairs two lists
 * greedily by repeatedly taking the highest remaining score. FindBestMatchInList and MatchAndOrder
 * filter the candidates for a single string against the strict and the normal threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Utils
{
    public class MappingHelper
    {
        public const int MAX_SCORE = 1000000; // this is returned in case of exact match

        public const int MAPPING_THRESHOLD_SCORE = 250000; // this is the minimal value that it counted as matching
        public const int MAPPING_THRESHOLD_SCORE_STRICT = 500000; // this is the minimal value that it counted as matching

        /// <summary>
        /// Scores are the intersection count times this value over the summed set sizes, so
        /// 2*|A∩B|/(|A|+|B|) becomes an integer from 0 to 1000000.
        /// </summary>
        private const int MULTIPLICATOR = 2000000; // helps to avoid floating point representation of scores

        public static IList<AutoStringMapping> AutoMap(IList<string> _leftStrings, IList<string> _rightStrings)
        {
            // this method performs navive mutual best hit matching as a quick aproximation for more complex solvers

            HashSet<string> leftStrings = new HashSet<string>(_leftStrings);
            // Converting to sets drops duplicate inputs, so each distinct string is scored and
            // mapped at most once.
            HashSet<string> rightStrings = new HashSet<string>(_rightStrings);

            List<AutoStringMapping> result = new List<AutoStringMapping>();

            // first calculate bigrams for all input strings
            Dictionary<string, ISet<string>> leftBigrams = new Dictionary<string, ISet<string>>();
            Dictionary<string, ISet<string>> rightBigrams = new Dictionary<string, ISet<string>>();

            foreach (string left in leftStrings)
            {
                leftBigrams.Add(left, ExtractBigrams(left));
            }

            foreach (string right in rightStrings)
            {
                rightBigrams.Add(right, ExtractBigrams(right));
            }

            // calculate scores for all possible combinations
            Dictionary<string, List<ValueScoreHolder>> scoreHolders = new Dictionary<string, List<ValueScoreHolder>>();

            foreach (KeyValuePair<string, ISet<string>> leftPair in leftBigrams)
            {
                List<ValueScoreHolder> values = new List<ValueScoreHolder>();

                foreach (KeyValuePair<string, ISet<string>> rightPair in rightBigrams)
                {
                    values.Add(new ValueScoreHolder { Right = rightPair.Key, Score = CalculateScore(leftPair.Key, leftPair.Value, rightPair.Key, rightPair.Value) });
                }

                // Sorting descending puts each left string's best remaining candidate at index 0,
                // so the loop below only needs to look at list heads.
                values = values.OrderByDescending(a => a.Score).ToList();

                scoreHolders.Add(leftPair.Key, values);
            }

            // now assign matches iteratively, depleting candidate lists as we assign them
            // should not happen but theoretically can be infinite loop, safe him with continue flag
            bool _continue = true;

            while (_continue)
            {
                _continue = false;
                // 1. find the largest score
                int bestScore = 0;
                string bestLeft = null;
                string bestRight = null;

                foreach (KeyValuePair<string, List<ValueScoreHolder>> pair in scoreHolders)
                {
                    // The strict comparison with bestScore starting at 0 means zero-score pairs
                    // are never assigned, and ties go to the first left key enumerated. No
                    // threshold applies here, so any positive score produces a mapping.
                    if (pair.Value.Count > 0 && pair.Value[0].Score > bestScore)
                    {
                        _continue = true;
                        bestLeft = pair.Key;
                        bestScore = pair.Value[0].Score;
                        bestRight = pair.Value[0].Right;
                    }
                }

                // assign the pair
                if (_continue)
                {
                    // Removing the chosen left entry and then the chosen right from every other
                    // list keeps the mapping one-to-one. The loop ends once no list has a head
                    // with a positive score.
                    scoreHolders.Remove(bestLeft);

                    result.Add(new AutoStringMapping() { Left = bestLeft, Right = bestRight, Mapped = true, Score = bestScore });

                    // remove the right from all score holders
                    foreach (List<ValueScoreHolder> scoreList in scoreHolders.Values)
                    {
                        scoreList.RemoveAll(a => a.Right.Equals(bestRight));
                    }

                }
            }

            // Only mapped pairs are returned, so strings left unmatched on either side do not
            // appear in the result.
            return result;
        }

        public static bool FindBestMatchInList(string _toMatch, IList<string> _strings, out string _match)
        {
            int bestScore = 0;
            _match = null;

            ISet<string> toMatchBigrames = ExtractBigrams(_toMatch);
            foreach (string s in _strings)
            {
                int currentScore = CalculateScore(_toMatch, toMatchBigrames, s, ExtractBigrams(s));

                // Only scores above 500000 qualify, and the strict comparison keeps the first of
                // tied candidates. When nothing qualifies, the method returns false and _match
                // stays null.
                if (currentScore > MAPPING_THRESHOLD_SCORE_STRICT && currentScore > bestScore)
                {
                    bestScore = currentScore;
                    _match = s;
                }
            }

            return bestScore > 0;
        }

        public static List<string> MatchAndOrder(string _toMatch, IList<string> _strings)
        {
            ISet<string> toMatchBigrames = ExtractBigrams(_toMatch);

            // For example, "night" and "nacht" share only "ht" among 4+4 bigrams, which gives
            // 1*2000000/8 = 250000. That is not above the threshold, so "nacht" would be excluded.
            return (
                from x in _strings
                let y = new ValueScoreHolder
                {
                    Right = x,
                    Score = CalculateScore(_toMatch, toMatchBigrames, x, ExtractBigrams(x))
                }
                where y.Score > MAPPING_THRESHOLD_SCORE
                orderby y.Score descending
                select y.Right).ToList();
        }

        public static int CalculateScore(string _a, string _b)
        {
            return CalculateScore(_a, ExtractBigrams(_a), _b, ExtractBigrams(_b));
        }

        private static int CalculateScore(string _a, ISet<string> _bigramsA, string _b, ISet<string> _bigramsB)
        {
            // Equality is checked before the length and digit guards, so identical strings that
            // contain digits, or two nulls, still score MAX_SCORE.
            if (string.Equals(_a, _b))
            {
                return MAX_SCORE;
            }

            if (string.Equals(_a, _b, StringComparison.InvariantCultureIgnoreCase))
            {
                return 999999;
            }


            // do not match very shord strings
            if (_a == null || _a.Length < 2 || _b == null || _b.Length < 2)
            {
                return 0;
            }

            // do not match anything containing a digit
            if (_a.Any(char.IsDigit) || _b.Any(char.IsDigit))
            {
                return 0;
            }

            // these methods allow optimization and execution based on bigrams
            int sumCardinalities = _bigramsA.Count + _bigramsB.Count;
            if (sumCardinalities == 0)
            {
                return 0;
            }

            HashSet<string> intersectHelper = new HashSet<string>(_bigramsA);
            intersectHelper.IntersectWith(_bigramsB);

            // For example, "night" and "nigh" have {ni,ig,gh,ht} and {ni,ig,gh}, which gives
            // 3*2000000/7 = 857142 after integer division.
            return intersectHelper.Count * MULTIPLICATOR / sumCardinalities;
        }

        private static ISet<string> ExtractBigrams(string _string)
        {
            HashSet<string> result = new HashSet<string>();

            if (_string == null || _string.Length < 2)
            {
                return result;
            }

            // Bigrams overlap: "abab" yields ab, ba, ab, which collapses to {ab, ba}, so repeated
            // bigrams count only once in the score.
            for (int i = 0; i < _string.Length - 1; i++)
            {
                result.Add(_string.Substring(i, 2));
            }

            return result;
        }

        private struct ValueScoreHolder
        {
            public string Right;
            public int Score;
        }
    }
}
