/*
 * Serializable look of a character token: part names, a body type number and five four-component
 * colors.
 */
using System;
using UnityEngine;

[Serializable]
public class CharacterTokenSaveData
{
  public string Eyes;
  public string Hair;
  public string Face;
  public string Beard;

  public int BodyType;

  public Vector4 SkinTone;
    
  public Vector4 HairColor;

  public Vector4 EyeColor;

  public Vector4 Color1;

  public Vector4 Color2;
}
