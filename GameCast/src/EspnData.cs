namespace GameCast
{
    /// <summary>
    /// Plain holder with two public string fields; both stay null until assigned.
    /// </summary>
    public class EspnData
    {
        public string summary;
        public string game_id;
    }
}
