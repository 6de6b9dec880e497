namespace MELLENIA.Powerups
{
    /// <summary>
    /// The kind of a powerup the player holds (PlayerPowerup.Type); no powerup kind is defined yet.
    /// </summary>
    public enum PowerupType
    {
        None
    }
}
