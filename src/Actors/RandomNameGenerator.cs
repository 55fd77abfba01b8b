using UnityEngine;

namespace Selmelix.Actors
{
    /// <summary>
    /// Makes "First Last" names from two short lists.
    /// </summary>
    public static class RandomNameGenerator
    {
        private static readonly string[] firstNames = { "Ada", "Bram", "Cleo", "Dario", "Edda", "Finn", "Greta", "Hugo", "Ilse", "Jonas" };
        private static readonly string[] lastNames = { "Amsel", "Berg", "Corvin", "Dahl", "Esser", "Falk", "Gruber", "Holm", "Imhof", "Jansen" };

        public static string GenerateFullName()
        {
            return firstNames[Random.Range(0, firstNames.Length)] + " " + lastNames[Random.Range(0, lastNames.Length)];
        }
    }
}
