// Stand-in state of a simulated camera (see SimulatedCameras.cs): numbered parameter groups that
// are added and removed (stream profiles, motion windows), and wildcard ("*") parameter names.
namespace Telvonex.Vapix
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    public partial class SimulatedCamera
    {
        /// <summary>
        ///     Adds the group named by the values' keys ("Group.X.Name" becomes "Group.X&lt;n&gt;.Name"
        ///     with the next free n) and gives its name ("X&lt;n&gt;").
        /// </summary>
        public string AddParameterGroup(string group, IDictionary<string, string> values)
        {
            lock (this.syncRoot)
            {
                var prefix = group + ".";
                var letter = values.Keys.Select(k => k.Substring(prefix.Length).Split('.')[0]).Distinct().SingleOrDefault();
                if (letter == null || values.Keys.Any(k => !k.StartsWith(prefix, StringComparison.Ordinal)))
                {
                    throw new VapixProtocolException("Error adding group " + group);
                }

                var pattern = new Regex("^" + Regex.Escape(prefix + letter) + "([0-9]+)\\.");
                var used = this.parameters.Keys.Select(k => pattern.Match(k)).Where(m => m.Success).Select(m => int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)).ToList();
                var name = letter + (used.Any() ? used.Max() + 1 : 0).ToString(CultureInfo.InvariantCulture);
                foreach (var value in values)
                {
                    this.parameters[prefix + name + value.Key.Substring((prefix + letter).Length)] = value.Value;
                }

                return name;
            }
        }

        /// <summary>Removes the named parameters or groups.</summary>
        public void RemoveParameters(IEnumerable<string> names)
        {
            lock (this.syncRoot)
            {
                foreach (var name in names)
                {
                    var keys = this.parameters.Keys.Where(k => k == name || k.StartsWith(name + ".", StringComparison.Ordinal)).ToList();
                    if (!keys.Any())
                    {
                        throw new VapixProtocolException("Error removing parameter " + name);
                    }

                    keys.ForEach(k => this.parameters.Remove(k));
                }
            }
        }

        /// <summary>Whether the key matches a name with "*" standing for one level of the tree.</summary>
        private static bool MatchesWildcard(string key, string name)
        {
            return name.Contains("*") && Regex.IsMatch(key, "^" + Regex.Escape(name).Replace("\\*", "[^.]+") + "$");
        }
    }
}
