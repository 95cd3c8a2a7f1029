// Stand-in for Visual Studio's smart tag types, which belong to the host and are served by no
// registry. Only the members that this project calls are declared. ISmartTagAction has no Icon:
// a WPF type in an interface member keeps the type from loading under Mono.
using System.Collections.ObjectModel;
using Microsoft.VisualStudio.Text.Tagging;

namespace Microsoft.VisualStudio.Language.Intellisense
{
    /// <summary>
    /// One entry of a smart tag's menu.
    /// </summary>
    public interface ISmartTagAction
    {
        string DisplayText { get; }

        void Invoke();
    }

    /// <summary>
    /// A group of smart tag actions.
    /// </summary>
    public class SmartTagActionSet
    {
        public ReadOnlyCollection<ISmartTagAction> Actions { get; private set; }

        public SmartTagActionSet(ReadOnlyCollection<ISmartTagAction> actions)
        {
            Actions = actions;
        }
    }

    public enum SmartTagType
    {
        Factoid,
        Ephemeral
    }

    /// <summary>
    /// A tag that offers its action sets as a menu over the tagged span.
    /// </summary>
    public class SmartTag : ITag
    {
        public SmartTagType SmartTagType { get; private set; }

        public ReadOnlyCollection<SmartTagActionSet> ActionSets { get; private set; }

        public SmartTag(SmartTagType smartTagType, ReadOnlyCollection<SmartTagActionSet> actionSets)
        {
            SmartTagType = smartTagType;
            ActionSets = actionSets;
        }
    }
}
