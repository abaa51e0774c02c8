using System.Reflection;

namespace VisioTask
{
    /// <summary>
    /// The version of the program's assembly.
    /// </summary>
    public class AssemblyVersion
    {
        public System.Version version = Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// "major.minor", for example "2.1".
        /// </summary>
        public string MajorMinor()
        {
            return version.Major.ToString() + "." + version.Minor.ToString();
        }
    }
}
