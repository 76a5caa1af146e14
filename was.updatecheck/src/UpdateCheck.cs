/*
 * Reports a newer release when the fetched version text, read as a number, exceeds the assembly's
 * major.minor read the same way. Any failure yields false.
 */
namespace was.updatecheck
{
    using System;
    using System.Globalization;
    using System.Reflection;

    public class UpdateCheck
    {
        public static bool UpdateAvailable(Assembly assem)
        {
            try
            {
                string version;
                string currentVersionString;
                double currentVersion;
                double currentApplicationVersion;
                AssemblyName name = assem.GetName();
                // Minor is padded to two digits so it reads as hundredths: version 2.5 gives
                // "2.05" and 2.12 gives "2.12", which order correctly as doubles for minors up to
                // 99.
                version = name.Version.Major.ToString() + "." + string.Format("{0:00}", name.Version.Minor);
                currentVersionString = CObtainCurrentVersion.FetchCurrentVersionString();
                if (currentVersionString == null)
                    return false;
                // Text that is not a number throws here and ends in the catch, giving false.
                currentVersion = Convert.ToDouble(currentVersionString, CultureInfo.InvariantCulture);
                currentApplicationVersion = Convert.ToDouble(version, CultureInfo.InvariantCulture);
                if (currentVersion > currentApplicationVersion)
                    return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
