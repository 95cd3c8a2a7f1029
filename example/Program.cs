/*
 * Runs the spelling check on one file outside Visual Studio. It builds a MEF container over the
 * two tagger providers, with a service provider that hands out an automation model for the
 * solution folder, and creates a spelling tagger and a smart tagger on a buffer holding the file's
 * text. It then pumps the WPF dispatcher until the spelling tagger first reports changed tags or
 * 30 seconds pass. Finally it asks the smart tagger for tags over the whole snapshot and prints
 * each flagged word with its 1-based line and column and its menu texts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using MelnoTec.SpellSharp.Vsx;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using VisualStudioHost;

/// <summary>
/// Does Visual Studio's part for one file: composes the extension's tagger providers, opens the
/// file in a buffer, lets the spelling check run on the dispatcher and prints what it flagged.
/// Usage: Example FILE CONTENT-TYPE [SOLUTION-FOLDER], with CONTENT-TYPE CSharp, plaintext or SQL.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("Usage: Example FILE CONTENT-TYPE [SOLUTION-FOLDER]   (CONTENT-TYPE: CSharp, plaintext or SQL)");
            // Exit code 2 means wrong usage.
            return 2;
        }

        string file = Path.GetFullPath(args[0]);
        // Without a third argument the file's own folder serves as the solution folder, which also
        // decides where CustomWords.txt is looked for.
        string solutionFolder = args.Length > 2 ? Path.GetFullPath(args[2]) : Path.GetDirectoryName(file);
        string customWords = Path.Combine(solutionFolder, "CustomWords.txt");
        // An existing CustomWords.txt is listed in the solution's "Solution items" folder;
        // otherwise the solution starts with no folder at all.
        var dte = File.Exists(customWords) ? new Dte(solutionFolder, customWords) : new Dte(solutionFolder);

        var container = new CompositionContainer(new TypeCatalog(typeof(SpellingTagger.Provider), typeof(SpellingSmartTagger.Provider)));
        // SpellingSmartTagger.Provider imports SVsServiceProvider, so it must be exported before
        // any provider's Value is created below.
        container.ComposeExportedValue<SVsServiceProvider>(new VisualStudioHost.ServiceProvider(dte));
        // Like Visual Studio, pick the provider of each tag type by its TagType metadata.
        var providers = container.GetExports<ITaggerProvider, IDictionary<string, object>>().ToList();
        // Single throws when no provider, or more than one, lists the tag type in its TagTypes
        // metadata.
        Func<Type, ITaggerProvider> providerOf = tagType => providers.Single(export => ((Type[])export.Metadata["TagTypes"]).Contains(tagType)).Value;

        var buffer = new TextBuffer(new ContentType(args[1]), File.ReadAllText(file));
        ITagger<SpellingTag> spellingTagger = providerOf(typeof(SpellingTag)).CreateTagger<SpellingTag>(buffer);
        ITagger<SmartTag> smartTagger = providerOf(typeof(SmartTag)).CreateTagger<SmartTag>(buffer);

        Console.WriteLine("Checking {0} as {1} on the dispatcher...", file, args[1]);
        var frame = new DispatcherFrame();
        // Either handler ends the frame and PushFrame returns, so only the first TagsChanged is
        // awaited, or the timeout, whichever comes first.
        spellingTagger.TagsChanged += (sender, e) => frame.Continue = false;
        var timeout = new DispatcherTimer { Interval = TimeSpan.FromSeconds(30) };
        timeout.Tick += (sender, e) => frame.Continue = false;
        timeout.Start();
        Dispatcher.PushFrame(frame);

        var snapshot = buffer.CurrentSnapshot;
        string text = snapshot.GetText();
        var everything = new NormalizedSnapshotSpanCollection(new SnapshotSpan(snapshot, 0, snapshot.Length));
        foreach (var smartTag in smartTagger.GetTags(everything))
        {
            int start = smartTag.Span.Start.Position;
            int line = text.Take(start).Count(character => character == '\n') + 1;
            int column = start - text.LastIndexOf('\n', Math.Max(0, start - 1));
            var actions = smartTag.Tag.ActionSets.SelectMany(actionSet => actionSet.Actions).Select(action => action.DisplayText);
            Console.WriteLine("{0} (line {1}, column {2}): {3}", smartTag.Span.GetText(), line, column, string.Join(" | ", actions));
        }

        // Returns 0 whether or not any word was flagged, and also when the timeout ended the wait.
        return 0;
    }
}
