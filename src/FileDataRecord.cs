/*
 * Pairs a file's name and path with its last modified time.
 */
using System;
using UnityEngine;

public class FileDataRecord
{
  public string FileName;
  public string FilePath;
  public DateTime LastModified;
}
