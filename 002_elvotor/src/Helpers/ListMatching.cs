/*
 * Finds the strains that every chosen filter lists, matched by name2.
 */
using System.Collections.Generic;
using System.Linq;

namespace elvotor.Helpers
{
    public static class ListMatching
    {
        public static List<StrainsModel> ListStrainMatches(Dictionary<string, List<StrainsModel>> filterStrainList)
        {
            if (filterStrainList == null || !filterStrainList.Any())
            {
                return new List<StrainsModel>();
            }

            // A null list counts as empty, so one null filter makes the result empty.
            var lists = filterStrainList.Values.Select(x => x ?? new List<StrainsModel>()).ToList();
            // Intersection starts from the first list, and duplicates by name2 keep their first
            // occurrence. For example, lists {A,B} and {B,C} give {B}.
            return lists.First()
                .Where(strain => lists.Skip(1).All(list => list.Exists(x => x.name2 == strain.name2)))
                .GroupBy(x => x.name2)
                .Select(g => g.First())
                .ToList();
        }
    }
}
