/*
 * Strains of data version 5 carry no usable image: their image is cleared, so that the lists show
 * their placeholder instead.
 */
using System.Collections.Generic;

namespace elvotor.Helpers
{
    public static class Version5ImageRemover
    {
        public static List<StrainsModel> StrainVersion5ImageRemover(List<StrainsModel> strains)
        {
            foreach (var strain in strains)
            {
                if (strain.version == 5)
                {
                    strain.image = string.Empty;
                }
            }
            return strains;
        }
    }
}
