/// <summary>
/// Five map zones, with Inn first at zero and IncaTemple last at four.
/// </summary>
public enum Zone
{
    Inn,
    Galleon,
    Wreck,
    Forest,
    IncaTemple
}
