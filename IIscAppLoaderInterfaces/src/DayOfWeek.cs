namespace IIscAppLoaderInterfaces
{
	/// <summary>
	/// The weekday of DPT 10.001 as the KNX bus numbers it: 0 is no day, 1 is Monday and 7 is Sunday.
	/// </summary>
    public enum DayOfWeek
    {
        NoDay = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        Sunday = 7
    }
}
