/*
 * Creates concrete challenges from templates, each copying the template's stat and rolling its
 * amount once, at construction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace VelneTo
{
    public class Challenge
    {
        public string stat;
        public int amount;

        public Challenge(ChallengeTemplate c)
        {
            stat = c.stat;
            // Unity's integer Random.Range excludes max: min 2, max 5 gives 2, 3 or 4.
            amount = Random.Range(c.min, c.max);
        }

        public static List<Challenge> FromChallengeTemplateList(List<ChallengeTemplate> templates)
        {
            List<Challenge> challenges = new List<Challenge>();
            foreach (ChallengeTemplate c in templates)
            {
                challenges.Add(new Challenge(c));
            }
            return challenges;
        }
    }
}
