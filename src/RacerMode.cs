/// <summary>
/// The tests expect a RealisticControl pref of 3 to select Realistic and 2 to select Simple.
/// </summary>
public enum RacerMode
{
    Simple,
    Realistic
}
