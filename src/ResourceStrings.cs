// The product's own strings are hidden behind numbers; they are not decoded here. ResolveString
// gives back the number it is given, as text, so every caller still gets a string to work with.
internal static class ResourceStrings
{
   internal static string ResolveString(int n)
   {
      return n.ToString(System.Globalization.CultureInfo.InvariantCulture);
   }
}
