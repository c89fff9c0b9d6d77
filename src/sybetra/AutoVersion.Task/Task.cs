#nullable enable
using AutoVersion.Task.VersionGenerators;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AutoVersion.Task
{
    /// <summary>
    /// MSBuild task that picks a generator by VersionGenerationMode and publishes the results
    /// through VersionOutput and PrereleaseOutput.
    /// </summary>
    public class AutoVersionTask : Microsoft.Build.Utilities.Task
    {
        #region Required parameters

        /// <summary>
        /// You should set correct version generation mode in VersionGenerationMode property
        /// </summary>
        [Required]
        public string VersionGenerationMode { get; set; }

        /// <summary>
        /// You should specify project directory. To find it You should print $(ProjectDir) on parameter list
        /// </summary>
        [Required]
        public string ProjectPath { get; set; }

        [Output]
        public string? VersionOutput { get; set; } = null;

        [Output]
        public string? PrereleaseOutput { get; set; } = null;

        #endregion Required parameters

        #region Not required parameters

        public int VersionMajor { get; set; }

        public int VersionMinor { get; set; }

        /// <summary>
        /// Date-time to calculate the version. Should be in format (m/d/yyyy; e.g 3/10/2018) and in in UTC format.
        /// </summary>
        public string ReferenceDate { get; set; }

        /// <summary>
        /// Version returned when the version can't be generated
        /// </summary>
        public string? CurrentVersion { get; set; }

        public int IncrementVersionPeriod { get; set; }

        public int AddToCommitsCount { get; set; }
        public bool TrackReferencedProjects { get; set; }

        private ITaskItem[] _referencedProjects = Array.Empty<ITaskItem>();
        public ITaskItem[] ReferencedProjects
        {
            get
            {
                return _referencedProjects;
            }
            set
            {
                // A null assignment is stored as an empty array, so the LINQ calls in Execute
                // never see null.
                _referencedProjects = value ?? Array.Empty<ITaskItem>();
            }
        }

        private string[] _additionalPaths = Array.Empty<string>();
        /// <summary>
        /// Additional paths to track versions from additional files: F# scripts, ...
        /// </summary>
        public string[] AdditionalPaths
        {
            get
            {
                return _additionalPaths;
            }
            set
            {
                // Null becomes an empty array, as with ReferencedProjects.
                _additionalPaths = value ?? Array.Empty<string>();
            }
        }

        /// <summary>
        /// In this algorithm version will change as soon as you save (and git see changes) fsproj or  *.fs file.
        /// Works only in generation modes: LastCommitTimePatch, CommitsCountPatch, LastCommitTimeFullVersion.
        /// </summary>
        public bool TrackWorkingTree { get; set; }

        #endregion Not required parameters

        public override bool Execute()
        {
            // Parsing is case-sensitive by name; numeric strings also parse, and a number outside
            // the enum reaches the factory and throws there.
            if (!Enum.TryParse<VersionGenerationMode>(this.VersionGenerationMode, out var mode))
            {
                this.Log.LogError($"Unsupported {nameof(VersionGenerationMode)}: {this.VersionGenerationMode}");
                return false;
            }

            // A fixed en-US format makes parsing independent of the build machine's culture, so
            // 3/10/2018 always reads as month 3, day 10.
            var dateFormat = CultureInfo.GetCultureInfo("en-US").DateTimeFormat;
            if (!DateTime.TryParse(ReferenceDate, dateFormat,
                DateTimeStyles.AllowWhiteSpaces, out var referenceDate))
            {
                this.Log.LogWarning("Can't parse ReferenceDate. Should be in en-US format (m/d/yyyy)");
                return false;
            }

            // Trailing separators are trimmed before these paths are quoted into git pathspecs.
            var paths = AdditionalPaths.Select(p => p.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

            if (TrackReferencedProjects)
            {
                // ItemSpec is the referenced project file, and its directory is what gets tracked.
                paths = paths.Concat(ReferencedProjects.Select(p => p.ItemSpec).Select(p => Path.GetDirectoryName(p)));
            }

            // Passing the task log lets exceptions from starting git show up as build errors.
            GitRunner gitRunner = new GitRunner(this.Log);

            var generator =
                VersionGeneratorFactory.GetVersionGenerator(mode, VersionMajor, VersionMinor,
                                                            IncrementVersionPeriod, AddToCommitsCount, referenceDate,
                                                            ProjectPath, this.Log, gitRunner, paths.ToArray(),
                                                            TrackWorkingTree);

            // A failed generation still returns true so the build continues; VersionOutput falls
            // back to CurrentVersion and PrereleaseOutput stays null.
            if (generator.TryGetVersion(out var version, out var prerelease))
            {
                VersionOutput = version;
                PrereleaseOutput = prerelease;
            }
            else
            {
                this.Log.LogWarning($"Can't generate version. Return default");
                VersionOutput = CurrentVersion;
            }

            return true;
        }
    }
}
