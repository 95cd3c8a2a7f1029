// Stand-in for Visual Studio's automation model (DTE2, the solution, its solution folders and
// items), which belongs to the host. It implements the project's own interfaces in src/EnvDTE and
// src/EnvDTE80 over a solution folder on disk; an item's file is the file on disk, so saving it has
// nothing to write and no item is ever open in an editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EnvDTE;
using EnvDTE80;

namespace VisualStudioHost
{
    public class Dte : DTE2, DTE
    {
        /// <summary>
        /// The solution Solution.sln in solutionFolder, as opened with the given files already
        /// listed in its "Solution items" folder.
        /// </summary>
        public Dte(string solutionFolder, params string[] solutionItems)
        {
            var solution = new SolutionStandIn(Path.Combine(solutionFolder, "Solution.sln"));
            if (solutionItems.Length > 0)
            {
                var folder = solution.AddSolutionFolder("Solution items");
                foreach (var solutionItem in solutionItems)
                {
                    folder.ProjectItems.AddFromFile(solutionItem);
                }
            }

            Solution = solution;
        }

        public Solution Solution { get; private set; }
    }

    public class SolutionStandIn : Solution, Solution2
    {
        private readonly List<Project> projects = new List<Project>();

        public SolutionStandIn(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; private set; }

        public Projects Projects { get { return new ProjectsStandIn(projects); } }

        public ProjectItem FindProjectItem(string FileName)
        {
            return projects.SelectMany(project => ((ProjectItemsStandIn)project.ProjectItems).Items)
                           .FirstOrDefault(item => string.Equals(Path.GetFileName(item[1]), Path.GetFileName(FileName), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Adds a solution folder; the host refuses a second one of the same name.
        /// </summary>
        public Project AddSolutionFolder(string Name)
        {
            if (projects.Any(project => project.Name == Name))
            {
                throw new ArgumentException("A solution folder of that name already exists.", "Name");
            }

            var folder = new ProjectStandIn(Name);
            projects.Add(folder);
            return folder;
        }

        public IEnumerator GetEnumerator()
        {
            return projects.GetEnumerator();
        }
    }

    public class ProjectsStandIn : Projects
    {
        private readonly IEnumerable<Project> projects;

        public ProjectsStandIn(IEnumerable<Project> projects)
        {
            this.projects = projects;
        }

        public IEnumerator GetEnumerator()
        {
            return projects.GetEnumerator();
        }
    }

    public class ProjectStandIn : Project
    {
        public ProjectStandIn(string name)
        {
            Name = name;
            ProjectItems = new ProjectItemsStandIn();
        }

        public string Name { get; set; }

        public ProjectItems ProjectItems { get; private set; }
    }

    public class ProjectItemsStandIn : ProjectItems
    {
        internal readonly List<ProjectItem> Items = new List<ProjectItem>();

        public ProjectItem AddFromFile(string FileName)
        {
            var item = new ProjectItemStandIn(Path.GetFullPath(FileName));
            Items.Add(item);
            return item;
        }

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }
    }

    public class ProjectItemStandIn : ProjectItem
    {
        private readonly string fileName;

        public ProjectItemStandIn(string fileName)
        {
            this.fileName = fileName;
        }

        /// <summary>
        /// FileNames is indexed from 1, as in Visual Studio.
        /// </summary>
        public string this[short index]
        {
            get
            {
                if (index != 1)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                return fileName;
            }
        }

        public short FileCount { get { return 1; } }

        public bool get_IsOpen(string ViewKind)
        {
            return false;
        }

        public void Save(string FileName)
        {
        }
    }
}
