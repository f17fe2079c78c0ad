using UnityEngine;

/// <summary>
/// A shared dice roller, created on first access.
/// </summary>
public class Dice
{
    private static Dice _instance;
    public static Dice Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Dice();
            }
            return _instance;
        }
    }
    private Dice(){}

    /// <summary>
    /// Sums count rolls of 1..sides. Random.Range with ints excludes its max, hence the +1; for
    /// example Roll(2, 6) gives 2..12, and a count of 0 gives 0.
    /// </summary>
    public int Roll(int count, int sides)
    {
        int total = 0;
        for (int i = 0; i < count; i++)
        {
            total += Random.Range(1, sides + 1);
        }
        return total;
    }
}
