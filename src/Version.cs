/*
 * Holds a three-part release number and prints it as Major.Minor.Patch, here 1.2.0.
 */
using System;
public class Version
{
    public string Major = "1";
    public string Minor = "2";
    public string Patch = "0";
    public override string ToString()
    {
        return Major + "." + Minor + "." + Patch;
    }
}
