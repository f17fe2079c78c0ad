/*
 * Holds one board cell's generated height, temperature, rainfall and biome, and turns the biome
 * into movement rules: a step cost and whether the cell can be walked or sailed.
 */
using UnityEngine;

public class BiomeCellData
{
  public Vector2Int BoardCoord;
  public float Height;
  public float Temperature;
  public float Rainfall;
  public BiomeType Biome;
  /// <summary>
  /// Starts true for a newly created cell.
  /// </summary>
  public bool IsNull = true;

  /// <summary>
  /// Mountains and Peaks cost 3, Forest and Swamp 2, and Plains, Tundra, Desert and Sea 1; any
  /// other biome falls back to 3.
  /// </summary>
  public int MoveCost()
  {
    if (Biome == BiomeType.Mountains) return 3;
    if (Biome == BiomeType.Peaks) return 3;
    if (Biome == BiomeType.Plains) return 1;
    if (Biome == BiomeType.Forest) return 2;
    if (Biome == BiomeType.Swamp) return 2;
    if (Biome == BiomeType.Tundra) return 1;
    if (Biome == BiomeType.Desert) return 1;
    if (Biome == BiomeType.Sea) return 1;
    return 3;
  }

  /// <summary>
  /// Only Plains, Forest, Swamp, Tundra and Desert are walkable; Sea and any other biome are not.
  /// </summary>
  public bool IsWalkable()
  {
    if (Biome == BiomeType.Mountains) return false;
    if (Biome == BiomeType.Peaks) return false;
    if (Biome == BiomeType.Plains) return true;
    if (Biome == BiomeType.Forest) return true;
    if (Biome == BiomeType.Swamp) return true;
    if (Biome == BiomeType.Tundra) return true;
    if (Biome == BiomeType.Desert) return true;
    if (Biome == BiomeType.Sea) return false;
    return false;
  }

  /// <summary>
  /// Sea is the only sailable biome.
  /// </summary>
  public bool IsSailable()
  {
    if (Biome == BiomeType.Mountains) return false;
    if (Biome == BiomeType.Peaks) return false;
    if (Biome == BiomeType.Plains) return false;
    if (Biome == BiomeType.Forest) return false;
    if (Biome == BiomeType.Swamp) return false;
    if (Biome == BiomeType.Tundra) return false;
    if (Biome == BiomeType.Desert) return false;
    if (Biome == BiomeType.Sea) return true;
    return false;
  }
}
