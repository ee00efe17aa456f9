// Stand-in for Yarn Spinner's presenter types (Yarn.Unity): lines, options and the presenter base class.
using System;
using System.Threading;
using UnityEngine;

namespace Yarn.Unity
{
    /// <summary>Marks a method as the handler of the `&lt;&lt;Name args&gt;&gt;` command.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class YarnCommandAttribute : Attribute
    {
        public YarnCommandAttribute(string name = null) => Name = name;
        public string Name { get; }
    }

    /// <summary>A line's text after markup (there is no markup here: the text as written).</summary>
    public struct MarkupParseResult
    {
        public string Text;
        public MarkupParseResult(string text) => Text = text;
    }

    /// <summary>A line ready to show: its text as written ("Name: text"), trailing "#tag" words dropped.</summary>
    public class LocalizedLine
    {
        public MarkupParseResult Text;
    }

    public struct LineCancellationToken
    {
    }

    public class DialogueOption
    {
        /// <summary>The node an option's trailing `&lt;&lt;jump Node&gt;&gt;` goes to, else null.</summary>
        public string DestinationNode;
    }

    /// <summary>A component the DialogueRunner hands lines and options to, awaiting what it returns.</summary>
    public abstract class DialoguePresenterBase : MonoBehaviour
    {
        public virtual YarnTask OnDialogueStartedAsync() => YarnTask.CompletedTask;
        public virtual YarnTask OnDialogueCompleteAsync() => YarnTask.CompletedTask;
        public virtual YarnTask RunLineAsync(LocalizedLine line, LineCancellationToken token) => YarnTask.CompletedTask;
        public virtual YarnTask<DialogueOption> RunOptionsAsync(DialogueOption[] dialogueOptions, CancellationToken cancellationToken) => default;
    }
}
