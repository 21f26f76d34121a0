namespace PrineFen
{
    /// <summary>
    /// Content folders; names are appended to them directly.
    /// </summary>
    public static class Paths
    {
        public const string PICTURE = "Resources/Pictures/";
    }
}
