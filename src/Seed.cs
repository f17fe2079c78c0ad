/*
 * A lazily created singleton holding three random 2D origins, for height, temperature and rainfall
 * noise. Each coordinate is Random.value times Dist, rounded to a whole number. With Dist at 1000
 * it lies in 0..1000; for example, 0.4567 gives 457.
 */
using UnityEngine;

public class Seed
{
    public Vector2 HeightNoiseOrigin;
    public Vector2 TemperatureNoiseOrigin;
    public Vector2 RainfallNoiseOrigin;

    public float Dist = 1000;

    private static Seed _instance;
    public static Seed Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = new Seed();
                _instance._setOrigins();
            }
            return _instance;
        }
    }
    private Seed(){}

    /// <summary>
    /// Replaces the shared instance rather than changing this one. Any reference taken from
    /// Instance earlier keeps the old origins, so read Instance again after a reset.
    /// </summary>
    public void ResetSeed()
    {
        _instance = new Seed();
        _instance._setOrigins();
    }

    private void _setOrigins()
    {
        HeightNoiseOrigin.x = System.Convert.ToInt32(Random.value * Dist);
        HeightNoiseOrigin.y = System.Convert.ToInt32(Random.value * Dist);
        TemperatureNoiseOrigin.x = System.Convert.ToInt32(Random.value * Dist);
        TemperatureNoiseOrigin.y = System.Convert.ToInt32(Random.value * Dist);
        RainfallNoiseOrigin.x = System.Convert.ToInt32(Random.value * Dist);
        RainfallNoiseOrigin.y = System.Convert.ToInt32(Random.value * Dist);        
    }

}
