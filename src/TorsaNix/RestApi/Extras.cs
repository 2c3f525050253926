namespace TorsaNix.RestApi
{
    /// <summary>
    /// Valeurs possibles du paramètre extras dans certaines requêtes à l'API.
    /// Correspond aux extras sur les produits (cf. wiki).
    /// </summary>
    public enum Extras
    {
        /// <summary>
        /// Pas de filtre.
        /// </summary>
        None = 0,

        /// <summary>
        /// S'il s'agit d'un jeu physique.
        /// </summary>
        Boardgames = 1,

        /// <summary>
        /// S'il s'agit d'un jeu software.
        /// </summary>
        Onlinegames = 2,

        /// <summary>
        /// Contient la fonction désignée (une ou plusieurs fonctions peuvent être workés sur une fiche produit).
        /// </summary>
        Features = 4,

        /// <summary>
        /// Contient le partenaire désigné (un ou plusieurs partenaires peuvent être workés sur une fiche produit).
        /// </summary>
        Partners = 8
    }
}
