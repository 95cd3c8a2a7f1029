using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using EnvDTE;
using EnvDTE80;

namespace MelnoTec.SpellSharp.Vsx
{
    /// <summary>
    /// Used to access the user's custom word set and to track and respond to custom word set changes.
    /// </summary>
    public static class CustomWordsDictionary
    {
        #region Constants
        private const string customWordsFileName = "CustomWords.txt";
        private const string solutionItemsFolderName = "Solution items";
        #endregion

        #region Fields
        private static readonly object dictionaryChangedSynchronizer = new object();
        private static EventHandler _DictionaryChanged;

        private static readonly object customWordSetSynchronizer = new object();
        /// <summary>
        /// Readers take this reference without a lock; a reload swaps in a whole new set instead of
        /// changing the old one, so a reader only ever sees a complete set.
        /// </summary>
        private static volatile HashSet<string> volatileCustomWordSet = CreateNewSet();
        private static string customWordSetFileName;
        private static FileSystemWatcher customWordSetFileWatcher;
        #endregion

        #region Event handling
        /// <summary>
        /// Event that gets raised when the user's custom dictionary has changed.
        /// </summary>
        public static event EventHandler Changed
        {
            add
            {
                lock (dictionaryChangedSynchronizer)
                {
                    _DictionaryChanged += value;
                }
            }
            remove
            {
                lock (dictionaryChangedSynchronizer)
                {
                    _DictionaryChanged -= value;
                }
            }
        }

        private static void RaiseDictionaryChanged() 
        {
            // The handler list is copied under the lock and called outside it, so a handler can
            // subscribe or unsubscribe without blocking on this lock.
            EventHandler handler;
            lock (dictionaryChangedSynchronizer)
            {
                handler = _DictionaryChanged;
            }

            if (handler != null)
            {
                handler(null, EventArgs.Empty);
            }
        }
        #endregion

        #region Internal methods
        private static HashSet<string> CreateNewSet()
        {
            // Case is ignored, so "Foo" and "foo" count as one custom word, both for lookup and
            // for duplicate checks when adding.
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs on a file watcher thread. The lock keeps a reload from overlapping the
        /// read-modify-write in AddWord.
        /// </summary>
        private static void CustomWordSetChanged(object sender, FileSystemEventArgs e)
        {
            // If anything goes wrong reloading the custom dictionary file, swallow it up because our 
            // in memory copy of the dictionary is still valid. It'll get reloaded when AddWord() is next called.
            try
            {
                lock (customWordSetSynchronizer)
                {
                    volatileCustomWordSet = ReadCustomWordsFile();

                    RaiseDictionaryChanged();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Points the custom word set at the item's file and watches that file. A call for the file
        /// already watched keeps its watcher.
        /// </summary>
        private static void WatchCustomWordsFile(ProjectItem customWordsFile)
        {
            string fileName = customWordsFile[1];
            if (customWordSetFileWatcher != null && customWordSetFileName == fileName)
            {
                return;
            }

            if (customWordSetFileWatcher != null)
            {
                customWordSetFileWatcher.Dispose();
            }

            customWordSetFileName = fileName;
            customWordSetFileWatcher = new FileSystemWatcher(Path.GetDirectoryName(fileName), Path.GetFileName(fileName));
            customWordSetFileWatcher.Changed += CustomWordSetChanged;
            customWordSetFileWatcher.EnableRaisingEvents = true;
        }

        private static HashSet<string> ReadCustomWordsFile()
        {
            // Each line becomes one word as written, with no trimming; a blank line adds an empty
            // string to the set.
            using (FileStream fileStream = File.OpenRead(customWordSetFileName))
            using (StreamReader fileReader = new StreamReader(fileStream))
            {
                HashSet<string> newSet = CreateNewSet();
                string currentLine;
                while ((currentLine = fileReader.ReadLine()) != null)
                {
                    newSet.Add(currentLine);
                }

                return newSet;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Loads and watches the solution's custom words file, when the solution has one.
        /// </summary>
        /// <param name="serviceProvider">Used to gain access to the instance of dte2.</param>
        public static void Initialize(IServiceProvider serviceProvider)
        {
            lock (customWordSetSynchronizer)
            {
                DTE2 dte = (DTE2)serviceProvider.GetService(typeof(DTE));
                if (dte == null)
                {
                    throw new InvalidOperationException("Unable to retrieve dte.");
                }

                ProjectItem customWordsFile = dte.Solution.FindProjectItem(customWordsFileName);
                if (customWordsFile != null)
                {
                    WatchCustomWordsFile(customWordsFile);
                    volatileCustomWordSet = ReadCustomWordsFile();
                }
            }
        }

        /// <summary>
        /// Determines if the supplied word is in the custom word set.
        /// </summary>
        /// <param name="word">Word to check.</param>
        /// <returns>True if the word is in the custom word set; otherwise false.</returns>
        public static bool IsCustomWord(string word)
        {
            // An empty word throws ArgumentNullException as well, not ArgumentException.
            if (String.IsNullOrEmpty(word))
            {
                throw new ArgumentNullException("word");
            }

            return volatileCustomWordSet.Contains(word);
        }

        /// <summary>
        /// Adds the given word to the user's dictionary file. This method 
        /// ensures the dictionary file exists, creating and adding it if not already
        /// present.
        /// </summary>
        /// <param name="serviceProvider">Used to gain access to the instance of dte2 for use by AddCustomWordsFileToSolution.</param>
        /// <param name="word">The word to add.</param>
        public static void AddWord(IServiceProvider serviceProvider, string word)
        {
            if (String.IsNullOrEmpty(word))
            {
                throw new ArgumentNullException("word");
            }

            // The whole read, add and rewrite happens under one lock, so two concurrent calls
            // cannot both read the old file and lose one word.
            lock (customWordSetSynchronizer)
            {
                if (String.IsNullOrEmpty(word))
                {
                    throw new ArgumentNullException("word");
                }

                DTE2 dte = (DTE2)serviceProvider.GetService(typeof(DTE));
                if (dte == null)
                {
                    throw new InvalidOperationException("Unable to retrieve dte.");
                }

                // Check if the custom words file is already part of the solution
                ProjectItem customWordsFile = dte.Solution.FindProjectItem(customWordsFileName);

                // if not, create and add it to the solution
                if (customWordsFile == null)
                {
                    customWordsFile = AddCustomWordsFileToSolution(dte);
                }

                // if it's already opened, save it so VS doesn't complain about not being able to access the file
                // e.g. By default, Text buffers are saved to disk by the operating system every minute.    
                if (customWordsFile.get_IsOpen(EnvDTE.Constants.vsViewKindAny))
                {
                    customWordsFile.Save();
                }

                WatchCustomWordsFile(customWordsFile);

                // add the word (no duplicates)
                HashSet<string> currentWords = ReadCustomWordsFile();
                // Add returns false for a word already present, ignoring case; the file is then
                // left untouched.
                if (!currentWords.Add(word))
                {
                    // word was a duplicate, not saving
                    return;
                }

                // Create truncates: the set merges words the file held twice, ignoring case, so
                // the new sorted list can be shorter than the old content.
                using (FileStream fileStream = File.Create(customWordSetFileName))
                using (StreamWriter fileWriter = new StreamWriter(fileStream))
                {
                    // Words are written in sorted order, so the file stays in a stable order after
                    // every add.
                    foreach (string nextWord in currentWords.OrderBy(value => value))
                    {
                        fileWriter.WriteLine(nextWord);
                    }

                    fileWriter.Close();
                }
            }
        }

        /// <summary>
        /// Creates the custom words file if it is missing and adds it to the solution items folder.
        /// </summary>
        /// <param name="dte">Used to create the folder to save the CustomWords file and the file it self.</param>
        private static ProjectItem AddCustomWordsFileToSolution(DTE2 dte)
        {
            // check if solution items folder exists: create it if not
            Project solutionItemsFolder = GetSolutionItemsFolderProject(dte);
            
            // create the custom dictionary file if it doesn't already exist (e.g. when it was removed / deleted)
            string solutionDirectory = Path.GetDirectoryName(dte.Solution.FullName);
            string customWordsFilePath = Path.Combine(solutionDirectory, customWordsFileName);
            // An existing file is reused as is, so a file left on disk after being removed from
            // the solution keeps its words.
            if (!File.Exists(customWordsFilePath))
            {
                // Opening and closing the writer at once leaves an empty file.
                using (File.CreateText(customWordsFilePath))
                {
                }
            }

            // add file to solution
            ProjectItem addedItem = solutionItemsFolder.ProjectItems.AddFromFile(customWordsFilePath);
            addedItem.Save();

            return addedItem;
        }

        /// <summary>
        /// Checks if solution items folder exists: creates it if not
        /// </summary>
        private static Project GetSolutionItemsFolderProject(DTE2 dte)
        {
            var solution = (Solution2)dte.Solution;
            var solutionItemsFolder = FindProject(solution, solutionItemsFolderName);
            if (solutionItemsFolder == null)
            {
                // Called only when no top-level entry of that name is found, so repeated calls do
                // not create duplicate folders.
                solutionItemsFolder = solution.AddSolutionFolder(solutionItemsFolderName);
            }

            return solutionItemsFolder;
        }

        /// <summary>
        /// Finds a project within a solution by name
        /// </summary>
        private static Project FindProject(Solution2 solution, string projectName)
        {
            // Only top-level entries are searched, and names must match exactly, including case.
            foreach (Project project in solution.Projects)
            {
                if (project.Name == projectName)
                {
                    return project;
                }
            }
            return null;
        }
        #endregion
    }
}
