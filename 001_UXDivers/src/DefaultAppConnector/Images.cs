namespace DefaultAppConnector
{
    /// <summary>
    /// Images an app connector supplies to the player's pages through the view models' image
    /// resolver.
    /// </summary>
    public enum Images
    {
        Logo
    }
}
