/*
 * A smart tag action that, when invoked, adds the misspelled word of its spelling tag to the
 * custom words dictionary through the tag's service provider.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.VisualStudio.Language.Intellisense;
using System.Windows.Media;

namespace MelnoTec.SpellSharp.Vsx.Actions
{
    public class AddToCustomWordsDictionaryAction : ISmartTagAction
    {
        public SpellingTag SpellingTag { get; private set; }
        public string DisplayText
        {
            get
            {
                return string.Format("Add '{0}' to custom words dictionary.", SpellingTag.MisspelledWord);
            }
        }

        public AddToCustomWordsDictionaryAction(SpellingTag spellingTag)
        {
            // A null tag is rejected up front because DisplayText and Invoke both read it.
            if (spellingTag == null)
            {
                throw new ArgumentNullException("spellingTag");
            }
            SpellingTag = spellingTag;
        }

        public void Invoke()
        {
            CustomWordsDictionary.AddWord(SpellingTag.ServiceProvider, SpellingTag.MisspelledWord);
        }


        public ReadOnlyCollection<SmartTagActionSet> ActionSets
        {
            // Returning null gives this action no nested action sets. The icon is null as well,
            // and the action is always enabled.
            get { return null; }
        }

        public ImageSource Icon
        {
            get { return null; }
        }

        public bool IsEnabled
        {
            get { return true; }
        }
    }
}
